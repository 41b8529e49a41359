// The platform image with a glowing edge: visible pixels that touch a transparent neighbour one
// texel away take FringeColour.
Texture2D SpriteTexture;
SamplerState SpriteSampler;

float2 ViewportResolution;
float4 FringeColour;

float4 MainPS(float4 vFrontColor : COLOR0, float4 vTexCoord0 : TEXCOORD0) : SV_Target
{
    float2 uv = vTexCoord0.xy;
    float4 texel = SpriteTexture.Sample(SpriteSampler, uv);
    if (texel.a == 0)
        return texel;

    float2 step = 1 / ViewportResolution;
    float neighbours = min(
        min(SpriteTexture.Sample(SpriteSampler, uv + float2(step.x, 0)).a, SpriteTexture.Sample(SpriteSampler, uv - float2(step.x, 0)).a),
        min(SpriteTexture.Sample(SpriteSampler, uv + float2(0, step.y)).a, SpriteTexture.Sample(SpriteSampler, uv - float2(0, step.y)).a));
    return neighbours == 0 ? FringeColour : texel;
}

technique PlatformFringe
{
    pass P0
    {
        PixelShader = compile ps_3_0 MainPS();
    }
};
