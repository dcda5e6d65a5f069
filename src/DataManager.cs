using FrameworkNs;

/// <summary>
/// 旧的数据入口，本地化文本取自框架的 I18nMgr
/// </summary>
public static class DataManager
{
    public static I18nManager I18nMgr => Framework.I18nMgr;
}
