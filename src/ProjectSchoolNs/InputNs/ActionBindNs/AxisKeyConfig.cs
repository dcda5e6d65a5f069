/*
 * Serializable description of an axis binding: which axis action to use, which direction
 * components to keep, and how to describe it. AxisAB and FreeNavAB read these fields in their Init
 * methods. Constructors that skip a field keep its initializer, which is Full direction and a
 * fresh default description.
 */
using ProjectSchoolNs.InputNs.PresetNs;
using System;

namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    [Serializable, I18nText]
    public class AxisKeyConfig : IKeyConfig, IEquatable<AxisKeyConfig>
    {
        public AxisActionType AxisActionType;
        /// <summary>
        /// IKeyConfig sees the same description object as the public field.
        /// </summary>
        ActionDescriptionInfo IKeyConfig.DescInfo => ActionDescriptionInfo;
        public ActionDescriptionInfo ActionDescriptionInfo = new ActionDescriptionInfo();
        public CheckDirectionType DirectionType = CheckDirectionType.Full;
        public AxisKeyConfig() { }
        public AxisKeyConfig(AxisActionType axisActionType)
        { this.AxisActionType = axisActionType; }
        public AxisKeyConfig(AxisActionType axisActionType, CheckDirectionType directionType, I18nText desc)
        {
            this.AxisActionType = axisActionType;
            this.DirectionType = directionType;
            this.ActionDescriptionInfo = new ActionDescriptionInfo(desc);
        }
        public AxisKeyConfig(AxisActionType axisActionType, CheckDirectionType directionType, DisplayType displayType)
        {
            this.AxisActionType = axisActionType;
            this.DirectionType = directionType;
            this.ActionDescriptionInfo = new ActionDescriptionInfo(displayType);
        }

        public bool Equals(AxisKeyConfig other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Equality looks only at axis type and direction, so two configs with different
            // descriptions compare equal.
            return AxisActionType == other.AxisActionType && DirectionType == other.DirectionType;
        }
    }
}
