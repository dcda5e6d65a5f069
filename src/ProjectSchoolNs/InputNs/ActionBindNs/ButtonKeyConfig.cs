/*
 * Serializable recipe for a button bind, consumed by ButtonAB.Init. It holds the key to bind,
 * which interaction handler to build, an optional modifier key for Combo1Click, and handler
 * settings for long-press and interval triggers. Settings belonging to handlers other than the
 * chosen one are kept but not read.
 */
using ProjectSchoolNs.InputNs.PresetNs;
using System;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    [Serializable, I18nText]
    public class ButtonKeyConfig : IKeyConfig, IEquatable<ButtonKeyConfig>
    {
        public ButtonKeyType KeyType;
        public BaseButtonAB.InteractionHandlerType HandlerType;
        public ButtonKeyType Modifier1KeyType;

        ActionDescriptionInfo IKeyConfig.DescInfo => ActionDescriptionInfo;
        public ActionDescriptionInfo ActionDescriptionInfo = new ActionDescriptionInfo();

        /// <summary>
        /// Copied into LongPressTriggerIH.KeepTime when HandlerType is LongPress.
        /// </summary>
        public float LongPressTime = 1.25f;
        public BaseButtonAB.IntervalTriggerIH.IntervalConfig IntervalConfig = new BaseButtonAB.IntervalTriggerIH.IntervalConfig();

        public ButtonKeyConfig() { }
        public ButtonKeyConfig(ButtonKeyType keyType, I18nText desc)
        {
            this.KeyType = keyType;
            this.ActionDescriptionInfo = new ActionDescriptionInfo(desc)
            {
                DescI18n = desc,
            };
        }

        public ButtonKeyConfig(ButtonKeyType keyType, DisplayType displayType)
        {
            this.KeyType = keyType;
            this.ActionDescriptionInfo = new ActionDescriptionInfo(displayType);
        }

        /// <summary>
        /// Stores the given description object itself, so later changes to that object show through
        /// in this config.
        /// </summary>
        public ButtonKeyConfig(ButtonKeyType keyType, ActionDescriptionInfo actionDescriptionInfo)
        {
            this.KeyType = keyType;
            this.ActionDescriptionInfo = actionDescriptionInfo;
        }

        public bool Equals(ButtonKeyConfig other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality covers key, handler type and modifier key only; description, long-press
            // time and interval settings are ignored.
            return KeyType == other.KeyType && HandlerType == other.HandlerType && Modifier1KeyType == other.Modifier1KeyType;
        }
    }

}
