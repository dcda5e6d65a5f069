/*
 * Facility condition built on the facility's Beautiful value that never blocks opening and instead
 * grades beauty against the serialized Levels table. Furniture-list and facility-detail changes
 * re-run Check while it is active. GetCurrentLevel, GetScore and GetLevelSliderData all walk
 * Levels in order and stop at the first threshold above the current beauty, so the table is
 * expected in ascending Value order.
 */
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using System;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public class BeautifulNeeded : FacilityOpenConditions
    {
        /// <summary>
        /// One beauty tier: Value is the beauty at which the tier is reached, Score its score, plus
        /// display name and colors.
        /// </summary>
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
            public float SatisfactionValue;
        }

        public LevelElement[] Levels;
        /// <summary>
        /// Satisfaction reported when beauty is below the first threshold.
        /// </summary>
        public float SatisfactionValue;

        public override FacilityOpenConditionType ConditionType => FacilityOpenConditionType.BeautifulNeeded;

        public override void OnStart()
        {
            base.OnStart();
            currentFacility.Room.OnFurnitureListChanged += Check;
            currentFacility.OnFacilityDetailChanged += Check;
        }

        public override void OnEnd()
        {
            base.OnEnd();
            currentFacility.Room.OnFurnitureListChanged -= Check;
            currentFacility.OnFacilityDetailChanged -= Check;
        }

        /// <summary>
        /// Returns the highest level whose Value is at most the current beauty. Example: thresholds
        /// 10, 20, 30 and beauty 25 give the 20 level; beauty 5 gives a blank element with Value 0
        /// and this class's SatisfactionValue.
        /// </summary>
        public LevelElement GetCurrentLevel()
        {
            LevelElement result = new LevelElement() { Value = 0, SatisfactionValue = SatisfactionValue };
            var value = currentFacility.Beautiful;
            for (int i = 0; i < Levels.Length; i++)
            {
                var ele = Levels[i];
                if (value < ele.Value)
                {
                    break;
                }
                result = ele;
            }

            return result;
        }

        protected override CheckConditionResult CheckCondition()
        {
            return new CheckConditionResult(true, Vector2Int.one);
        }

        protected override Sprite OnGetIcon()
        {
            return AssetNs.SpriteTable.GetSprite("I_Common_icon_Dark_00");
        }

        protected override string OnGetMessage()
        {
            return null;
        }

        protected override string OnGetTips()
        {
            return OnGetMessage();
        }

        public override void OnUIClick()
        {
            // Opens room building in add mode and the furniture panel on its windows-and-doors
            // page.
            GlobalToolsModule.organizationBuilder.StartBuild(currentFacility, AreaBuilder.ModifiMode.Add);
            UI_Main.Instance.furnitureBuildPanel.SetFcilityAndUIType(currentFacility, PlaceableBase.UIPanelType.windowsAndDoors);
        }

        public LevelSliderData<int> GetLevelSliderData()
        {
            return GetLevelSliderData(Levels, currentFacility.Beautiful);
        }

        /// <summary>
        /// Builds one slider item per level, with Range running from the previous threshold (0 for
        /// the first) to its own Value. The current item is the first level whose Value exceeds the
        /// beauty, and CurrentUserData is the score of the level before it, or 0. Example:
        /// thresholds 10, 20, 30 with scores 1, 2, 3 and beauty 15 select the second item with user
        /// data 1; beauty 35 falls through to the last item with user data 2.
        /// </summary>
        internal static LevelSliderData<int> GetLevelSliderData(LevelElement[] levels, float value)
        {
            LevelSliderData<int> result =
                new LevelSliderData<int>(value);

            float last = 0;

            for (int i = 0; i < levels.Length; i++)
            {
                var ele = levels[i];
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
            // This fallback indexes the last item, so levels must not be empty.
            if (result.CurrentItemData == null)
            {
                result.CurrentItemData = result.ItemDatas[^1];
                result.CurrentUserData = result.ItemDatas.Count > 1 ? result.ItemDatas[^2].UserData : 0;
            }

            return result;
        }

        private int GetMaxScore()
        {
            // Takes the last level's Score as the maximum.
            return Levels[^1].Score;
        }

        /// <summary>
        /// Returns the score of the highest level reached (0 below the first), the maximum score,
        /// and a level index clamped to the last index. Example with levels at 10, 20, 30: beauty
        /// 25 gives index 2; beauty 35 gives 3, clamped to 2; beauty 5 gives score 0 and index 0.
        /// </summary>
        public (int, int, int, int) GetScore()
        {
            int current = 0;
            int max = GetMaxScore();
            int index = 0;
            int maxIndex = 0;
            var value = currentFacility.Beautiful;
            maxIndex = Levels.Length - 1;
            current = 0;
            index = 0;
            for (int i = 0; i < Levels.Length; i++)
            {
                var ele = Levels[i];
                if (value < ele.Value)
                {
                    break;
                }
                current = ele.Score;
                index = i + 1;
            }
            index = Mathf.Min(index, maxIndex);

            return (current, max, index, maxIndex);
        }

        public override void RefreshRedPoint(OrganizationalNs.Organization organization)
        {
            if (redPointHandler == null)
            {
                // Created on first call, with the organization id in the red point key; the
                // warning is set while the condition is false.
                redPointHandler = new(RedPointNs.TypeRedPoint.Warning, "Organization.State.{0}.0.Env.Beautiful", organization.Id);
            }
            redPointHandler.Set = !IsTrue;
        }
    }
}
