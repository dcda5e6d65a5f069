/*
 * Holds the text, display mode and device mask that describe a bound input action. It is
 * serializable so key configs can embed it, and it is exposed read-only through
 * IActionDescriptionInfo. Desc is a string view over DescI18n: reading it resolves the text, and
 * writing it replaces DescI18n with a raw value.
 */
using FrameworkNs;
using System;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    [Serializable, I18nText]
    public class ActionDescriptionInfo : IActionDescriptionInfo, IEquatable<ActionDescriptionInfo>
    {
        public I18nText DescI18n;
        public string Desc
        {
            get => DescI18n.GetText();
            set => DescI18n = I18nText.NewRawValue(value);
        }
        public DisplayType DisplayType;
        public InputDeviceMask DeviceMask = InputDeviceMask.All;
        public ActionDescriptionInfo() { }
        public ActionDescriptionInfo(I18nText descI18n)
        {
            this.DescI18n = descI18n;
        }
        public ActionDescriptionInfo(DisplayType displayType)
        { this.DisplayType = displayType; }

        DisplayType IActionDescriptionInfo.DisplayType => DisplayType;
        InputDeviceMask IActionDescriptionInfo.DeviceMask => DeviceMask;

        public bool Equals(ActionDescriptionInfo other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Two infos are equal when text, display mode and device mask all match; reference
            // equality is only a shortcut.
            return DescI18n.Equals(other.DescI18n) && DisplayType == other.DisplayType && DeviceMask == other.DeviceMask;
        }
    }
}
