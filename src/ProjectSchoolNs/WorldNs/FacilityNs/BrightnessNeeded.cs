using ProjectSchoolNs.UINs;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    /// <summary>
    /// Lighting condition; it always passes and only grades the facility's Brightness (0 to 3)
    /// against Levels, sorted by ascending Value.
    /// </summary>
    public class BrightnessNeeded : FacilityOpenConditions
    {
        public BeautifulNeeded.LevelElement[] Levels;

        public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.BrightnessNeeded;

        private float Value => (float)currentFacility.Brightness;

        protected override CheckConditionResult CheckCondition()
        {
            return new CheckConditionResult(true, Vector2Int.one);
        }

        protected override string OnGetMessage()
        {
            return null;
        }

        /// <summary>
        /// One slider item per level, Range running from the previous threshold to its own; the
        /// current item is the first threshold not yet reached, else the last.
        /// </summary>
        public LevelSliderData<int> GetLevelSliderData()
        {
            return BeautifulNeeded.GetLevelSliderData(Levels, Value);
        }

        /// <summary>
        /// Returns (score of the last level reached, max score, text color of that level).
        /// </summary>
        public (int, int, Color) GetScore()
        {
            int current = 0;
            Color color = Levels.Length > 0 ? Levels[0].TextColor : Color.white;
            var value = Value;
            foreach (var ele in Levels)
            {
                if (value < ele.Value)
                {
                    break;
                }
                current = ele.Score;
                color = ele.TextColor;
            }

            return (current, Levels.Length > 0 ? Levels[^1].Score : 0, color);
        }
    }
}
