using System;

/// <summary>
/// 随机池中的一项：权重 chance 和内容 item
/// </summary>
[Serializable]
public struct RandomListItem<T>
{
    public float chance;
    public T item;

    public RandomListItem(float chance, T item)
    {
        this.chance = chance;
        this.item = item;
    }
}
