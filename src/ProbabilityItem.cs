using System;

/// <summary>
/// 按概率抽取的一项：权重 Probability 和内容 Value
/// </summary>
[Serializable]
public struct ProbabilityItem<T>
{
    public float Probability;
    public T Value;

    public ProbabilityItem(float probability, T value)
    {
        Probability = probability;
        Value = value;
    }
}
