/*
 * Every three seconds of accumulated update time, the character's room is checked: the code looks
 * up the area at the character's grid cell and, if it is a Room, the facility tied to that room.
 * The stored value becomes 2 minus that facility's brightness when the brightness is below
 * DarkBrightness, and 1 otherwise. InRoomAndBlack is set alongside, so callers can tell the dark
 * case apart. Between checks, the value and the flag keep their last result.
 */
using FrameworkNs;
using Zennerix.Map;
using ProjectSchoolNs.WorldNs;
using System;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 亮度需求：每 3 秒看一次所在房间设施的亮度（0~3）。低于 1 算太暗，值为 2 - 亮度，
    /// 即全黑时为 2；不在暗处时为 1。学习头晕、麻痹读它作倍率
    /// </summary>
    [Serializable]
    public class CharacterBrightnessNeeded : CharacterCustomProperty_Float
    {
        private const float DarkBrightness = 1f;
        /// <summary>
        /// Holds the deltaTime accumulated since the last check.
        /// </summary>
        private float checkTime;

        public bool InRoomAndBlack { get; private set; }

        private class CharacterBrightnessNeededFactory : FloatPropertyFactory<CharacterBrightnessNeeded>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.CharacterBrightnessNeeded;
            public override object DefaultPropertyValue => 1f;
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 1f;
        }

        protected override void OnUpdate(float deltaTime)
        {
            this.checkTime += deltaTime;
            if (this.checkTime < 3)
            {
                return;
            }

            // Resets to zero rather than subtracting 3, so any overshoot from a long frame is
            // dropped instead of being carried into the next interval.
            this.checkTime = 0;
            // Both results are reset before the lookups, so a failure at any step of the chain
            // leaves the neutral value of 1 with the flag off.
            InRoomAndBlack = false;
            this.value = 1f;
            if (Module<MapModule>.Instance.TryGetArea(this.characterEntity.GridPositionInt3, out Area area)
                && area is Room room
                && Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out MapFacility mapFacility)
                && mapFacility.Brightness < DarkBrightness)
            {
                InRoomAndBlack = true;
                // For example, brightness 0.25 gives 1.75. The value stays above 1 in this branch
                // and reaches 2 only at brightness 0.
                this.value = 2f - (float)mapFacility.Brightness;
            }
        }
    }
}
