using ProjectSchoolNs.UINs;
using System;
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
        [Serializable]
        [I18nText]
        public struct LevelElement
        {
            public float Value;
            public I18nText Name;
            public Color BackgroundColor;
            public Color TextColor;
            public Color KeyColor;
            public int Score;
        }

        public LevelElement[] Levels;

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
            var value = Value;
            var result = new LevelSliderData<int>(value);
            float last = 0;
            for (int i = 0; i < Levels.Length; i++)
            {
                var ele = Levels[i];
                result.ItemDatas.Add(new LevelSliderItemData<int>()
                {
                    UserData = ele.Score,
                    Content = ele.Name.GetText(),
                    BgColor = ele.BackgroundColor,
                    BlockColor = ele.KeyColor,
                    ContentColor = ele.TextColor,
                    Range = new Vector2(last, ele.Value),
                });
                last = ele.Value;
                if (result.CurrentItemData == null && value < ele.Value)
                {
                    result.CurrentItemData = result.ItemDatas[^1];
                    result.CurrentUserData = result.ItemDatas.Count > 1 ? result.ItemDatas[^2].UserData : 0;
                }
            }

            if (result.CurrentItemData == null)
            {
                result.CurrentItemData = result.ItemDatas[^1];
                result.CurrentUserData = result.ItemDatas.Count > 1 ? result.ItemDatas[^2].UserData : 0;
            }

            return result;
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
