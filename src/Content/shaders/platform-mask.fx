// The platform image cut by its mask: the drawn texture times the mask's alpha.
Texture2D SpriteTexture;
SamplerState SpriteSampler;
Texture2D MaskTexture;
SamplerState MaskSampler;

float4 MainPS(float4 vFrontColor : COLOR0, float4 vTexCoord0 : TEXCOORD0) : SV_Target
{
    float4 texel = SpriteTexture.Sample(SpriteSampler, vTexCoord0.xy);
    return texel * MaskTexture.Sample(MaskSampler, vTexCoord0.xy).a;
}

technique PlatformMask
{
    pass P0
    {
        PixelShader = compile ps_3_0 MainPS();
    }
};
