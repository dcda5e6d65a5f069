/*
 * Serializable recipe for NavigateAB. It holds a preset key type, or Custom with two button keys,
 * plus descriptions for the whole bind and for each direction, all of which start hidden.
 */
using ProjectSchoolNs.InputNs.PresetNs;
using System;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    [Serializable, I18nText]
    public class NavigateKeyConfig : IKeyConfig, IEquatable<NavigateKeyConfig>
    {
        ActionDescriptionInfo IKeyConfig.DescInfo => ActionDescriptionInfo;

        public NavigateKeyType KeyType;
        /// <summary>
        /// Read by NavigateAB only when KeyType is Custom.
        /// </summary>
        public ButtonKeyType NegativeKeyType;
        public ButtonKeyType PositiveKeyType;

        public ActionDescriptionInfo ActionDescriptionInfo = new ActionDescriptionInfo{ DisplayType = DisplayType.Hide };
        public ActionDescriptionInfo NegativeActionDescriptionInfo = new ActionDescriptionInfo { DisplayType = DisplayType.Hide };
        public ActionDescriptionInfo PositiveActionDescriptionInfo = new ActionDescriptionInfo { DisplayType = DisplayType.Hide };
        public NavigateKeyConfig()
        {
        }

        /// <summary>
        /// Leaves the two button keys at their enum default, which only matters for Custom.
        /// </summary>
        public NavigateKeyConfig(NavigateKeyType keyType)
        {
            KeyType = keyType;
        }

        public bool Equals(NavigateKeyConfig other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality compares key type and both button keys; the three descriptions are ignored.
            return KeyType == other.KeyType && NegativeKeyType == other.NegativeKeyType && PositiveKeyType == other.PositiveKeyType;
        }
    }
}
