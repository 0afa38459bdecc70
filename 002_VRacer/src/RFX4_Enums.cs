//Shared enums
public enum RFX4_ShaderProperties
{
    _TintColor,
    _Cutoff,
    _Color,
    _EmissionColor,
    _MaskPow,
    _Cutout,
    _Speed,
    _BumpAmt,
    _MainColor,
    _Distortion,
    _FresnelColor,
}
/// <summary>
/// Texture property names spelled as shader properties, such as _MainTex; _Cutout also appears in
/// the enum above.
/// </summary>
public enum RFX4_TextureShaderProperties
{
    _MainTex,
    _DistortTex,
    _Mask,
    _Cutout,
    _CutoutTex,
    _Bump,
    _BumpTex,
    _EmissionTex,
}
