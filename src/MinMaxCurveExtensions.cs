using UnityEngine;

/// <summary>
/// 取 ParticleSystem.MinMaxCurve 在某处的范围：常量和单曲线模式上下限相同
/// </summary>
public static class MinMaxCurveExtensions
{
    /// <summary>
    /// x 为下限，y 为上限
    /// </summary>
    public static Vector2 EvMinMaxCurve(this ParticleSystem.MinMaxCurve curve, float time)
    {
        return new Vector2(curve.Evaluate(time, 0f), curve.Evaluate(time, 1f));
    }

    /// <summary>
    /// 在 time 处的下限和上限之间按 lerp 插值，如范围 10~20、lerp 0.5 得 15
    /// </summary>
    public static float EvMinMaxCurveAndLerp(this ParticleSystem.MinMaxCurve curve, float time, float lerp)
    {
        var range = curve.EvMinMaxCurve(time);
        return Mathf.Lerp(range.x, range.y, lerp);
    }
}
