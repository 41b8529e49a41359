// World sprites. The effect rides in the vertex colour's alpha byte (see ShaderEffect): 0 is
// OpaqueTint, 1 is Pulse; the all-zero colour is None; any other alpha tints as usual.
Texture2D SpriteTexture;
SamplerState SpriteSampler;

// Swings between 0.5 and 1 (RenderSystem).
float PulseValue;

float4 MainPS(float4 vFrontColor : COLOR0, float4 vTexCoord0 : TEXCOORD0) : SV_Target
{
    float4 texel = SpriteTexture.Sample(SpriteSampler, vTexCoord0.xy);
    float effect = round(vFrontColor.a * 255);

    // None: the texture as it is.
    if (all(vFrontColor == 0))
        return texel;

    // OpaqueTint: the texture's alpha stencil filled with the colour (premultiplied).
    if (effect == 0)
        return float4(vFrontColor.rgb * texel.a, texel.a);

    // Pulse: a white ripple over the texture, strongest when PulseValue is lowest.
    if (effect == 1)
    {
        float ripple = 0.5 + 0.5 * sin((vTexCoord0.x + vTexCoord0.y) * 25 + PulseValue * 12.566);
        return float4(lerp(texel.rgb, texel.aaa, (1 - PulseValue) * 2 * ripple), texel.a);
    }

    return texel * vFrontColor;
}

technique Sprite
{
    pass P0
    {
        PixelShader = compile ps_3_0 MainPS();
    }
};
