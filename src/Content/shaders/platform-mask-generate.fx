// A platform's solid mask: opaque white where the texture has any alpha, transparent elsewhere.
Texture2D SpriteTexture;
SamplerState SpriteSampler;

float4 MainPS(float4 vFrontColor : COLOR0, float4 vTexCoord0 : TEXCOORD0) : SV_Target
{
    float4 texel = SpriteTexture.Sample(SpriteSampler, vTexCoord0.xy);
    return texel.a > 0 ? float4(1, 1, 1, 1) : float4(0, 0, 0, 0);
}

technique PlatformMaskGenerate
{
    pass P0
    {
        PixelShader = compile ps_3_0 MainPS();
    }
};
