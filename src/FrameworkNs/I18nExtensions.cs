namespace FrameworkNs
{
    /// <summary>
    /// A key read as localized text, through the framework's I18nManager.
    /// </summary>
    public static class I18nExtensions
    {
        public static string I18N(this string key)
        {
            return Framework.I18nMgr.GetText(key);
        }

        /// <summary>
        /// The localized text of the key, formatted with the arguments.
        /// </summary>
        public static string I18NF(this string key, params object[] args)
        {
            return Framework.I18nMgr.GetFormartText(key, null, args);
        }
    }
}
