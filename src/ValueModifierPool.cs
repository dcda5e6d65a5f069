/*
 * Two shared pools of ValueModifier: one makes modifiers without history, for quick sums, and one
 * with history, for breakdowns. Every take and recycle calls Reset, so pooled objects start clean,
 * but their base value stays until Init is called.
 */
using FrameworkNs.PoolNs;

public class ValueModifierPool : ObjectPool<ValueModifier>
{
    // 池用与计算，不收集历史数据
    public static ValueModifierPool Pool = new ValueModifierPool(false);

    // 历史池用于展示历史信息
    public static ValueModifierPool HistoryPool = new ValueModifierPool(true);

    private bool useHistory;

    public ValueModifierPool(bool useHistory) : base(null, null, null, null)
    {
        this.useHistory = useHistory;
        createMethod = createElement;
        takeMethod = takeElement;
        recycleMethod = recycleElement;
    }

    private void takeElement(ValueModifier obj)
    {
        obj.Reset();
    }

    private void recycleElement(ValueModifier obj)
    {
        obj.Reset();
    }

    private ValueModifier createElement()
    {
        return new ValueModifier(useHistory);
    }
}
