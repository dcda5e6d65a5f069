/*
 * A localization source that never fails. It wraps the incoming value in a red rich-text color
 * tag, or wraps the key when the value is null or empty, and always returns true.
 */
using System;
using FrameworkNs.LocalizationNs;

namespace ProjectSchoolNs.FrameworkExNs
{
    [Serializable]
    public class FallbackLocalization : ILocalization
    {
        public string Fallback = "<color=red>{0}</color>";

        public bool TryGetText(string key, ref string value)
        {
            if (!string.IsNullOrEmpty(value)) {
                value = string.Format(Fallback, value);
                return true;
            }

            value = string.Format(Fallback, key);
            return true;
        }
    }
}
