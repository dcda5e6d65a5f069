/// <summary>
/// 以成员名作本地化键的文本（调用处用 nameof 取键，值为缺省文本）
/// </summary>
public static class KeyNameValue
{
    public const string key设施当前效率 = "设施当前效率";
}
