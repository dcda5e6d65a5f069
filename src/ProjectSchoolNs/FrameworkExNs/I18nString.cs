/*
 * A serializable text reference resolved through the framework's I18n manager. With no Key, Value
 * itself is looked up. Otherwise Key is looked up and Value is passed as the second argument.
 */
using System;
using FrameworkNs;
using FrameworkNs.LocalizationNs;

namespace ProjectSchoolNs.FrameworkExNs
{
    [Serializable]
    public class I18nString
    {
        public string Key;
        public string Value;

        public string GetValue()
        {
            if (string.IsNullOrEmpty(Key)) {
                return Framework.I18nMgr.GetText(Value);
            }

            return Framework.I18nMgr.GetText(Key, Value);
        }
    }
}
