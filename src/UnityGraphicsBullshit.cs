/*
 * Holds two static, freely settable main light shadow options, which default to casting shadows at
 * 2048 resolution.
 */
using UnityEngine.Rendering.Universal;

/// <summary>
/// URP 资源里未公开的主光源阴影设置：是否投射阴影、阴影贴图分辨率
/// </summary>
public static class UnityGraphicsBullshit
{
    public static bool MainLightCastShadows { get; set; } = true;

    public static ShadowResolution MainLightShadowResolution { get; set; } = ShadowResolution._2048;
}
