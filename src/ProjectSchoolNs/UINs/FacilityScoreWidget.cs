/*
 * Shows a column of score rows for an organization's map facility: beauty, brightness and
 * minimum-area conditions, one row per leader job slot, and a furniture bonus row. DataUIBase
 * drives it. BeforeChangeData and AfterChangeData move the facility's detail-changed and
 * open-state subscriptions from the old organization to the new one, and RefreshUI rebuilds the
 * rows. Each TryGet method fills an EnvironmentLevelPointUIElement.Data, and RefreshUI collects
 * them in a pooled list and hands them to pooled elements in that order. The widget's active state
 * follows the facility's open state.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class FacilityScoreWidget : DataUIBase<Organization>
    {
        [SerializeField] private EnvironmentLevelPointUIElement elementPrefab = null!;
        /// <summary>
        /// Indexed by row kind: 0 beauty, 1 brightness, 2 size, 3 job slot, 4 furniture, so at
        /// least five sprites are needed.
        /// </summary>
        [SerializeField] private Sprite[] icons = null!;
        [SerializeField] private Transform elementParent = null!;

        /// <summary>
        /// Created on the first RefreshUI from elementPrefab and elementParent, then reused.
        /// </summary>
        private SimpleElementContainer<EnvironmentLevelPointUIElement> elementContainer = null!;
        /// <summary>
        /// Last organization whose OnOpenStateChanged was subscribed. BeforeChangeData only removes
        /// the detail-changed handler, so AfterChangeData uses this to drop the open-state handler.
        /// </summary>
        private Organization oldData = null!;

        protected override void BeforeChangeData(Organization oldData)
        {
            base.BeforeChangeData(oldData);
            // AfterChangeData returns early for a null organization or one without a facility, so
            // such an organization never had a handler added.
            if (!oldData || oldData.MapFacility == null) return;
            oldData.MapFacility.OnFacilityDetailChanged -= RefreshUI;
        }

        protected override void AfterChangeData(Organization newData)
        {
            base.AfterChangeData(newData);
            if (!newData || newData.MapFacility == null) return;
            newData.MapFacility.OnFacilityDetailChanged += RefreshUI;
            if (oldData && oldData.MapFacility != null)
            {
                oldData.MapFacility.OnOpenStateChanged -= SetState;
            }

            newData.MapFacility.OnOpenStateChanged += SetState;
            this.oldData = newData;
        }

        private void SetState(bool open)
        {
            // The facility event can fire after this component is destroyed. Unity's bool check is
            // false then, and touching gameObject would throw.
            if (!this) return;
            gameObject.SetActive(open);
        }

        protected override void RefreshUI(Organization data)
        {
            if (!data || data.MapFacility == null) return;
            // This runs before the rows are built, so a closed facility hides the widget while its
            // rows are still refreshed.
            SetState(data.MapFacility?.IsOpen ?? false);

            elementContainer ??= new(elementPrefab, elementParent);

            // Elements are taken from the scope in the order the data list is filled. The pooled
            // list goes back to the pool when the block ends.
            using (var scope = elementContainer.InitVisibleElementByScope())
            using (CollectionPool.GetCollectionScope<List<EnvironmentLevelPointUIElement.Data>>(out var datas))
            {
                if (TryGetBeautifulData(data, out var d)) datas.Add(d);
                if (TryGetBrightnessData(data, out d)) datas.Add(d);
                if (TryGetSizeData(data, out d)) datas.Add(d);
                // Adds zero or more rows straight into the list, one per leader job slot, placing
                // them between the size and furniture rows.
                TryGetJobData(data, datas);
                if (TryGetFurnitureData(data, out d)) datas.Add(d);

                foreach (var f in datas)
                {
                    scope.TakeOne().SetData(f);
                }
            }
        }

        /// <summary>
        /// Uses the first BeautifulNeeded condition. Name, colours and score come from the slider's
        /// current item, and the slider itself is passed on for the element to draw.
        /// </summary>
        private bool TryGetBeautifulData(Organization data, out EnvironmentLevelPointUIElement.Data eData)
        {
            var beauty = data.MapFacility.OperatingConditionsInstance.
                    FirstT<BeautifulNeeded>();

            if (beauty == null)
            {
                eData = default;
                return false;
            }

            var sliderData = beauty.GetLevelSliderData();
            sliderData.Even = true;
            sliderData.ShowItemContent = false;

            eData.NameColor = sliderData.CurrentItemData.ContentColor;
            eData.Name = sliderData.CurrentItemData.Content;
            eData.Score = sliderData.CurrentUserData;
            eData.SliderData = sliderData;
            eData.Icon = icons[0];
            eData.BgColor = sliderData.CurrentItemData.BgColor;
            eData.GetTips = GetBeautifulTips;
            return true;
        }

        /// <summary>
        /// Same shape as the beauty row, built from BrightnessNeeded with icon 1 and the brightness
        /// tips.
        /// </summary>
        private bool TryGetBrightnessData(Organization data, out EnvironmentLevelPointUIElement.Data eData)
        {
            var bNeed = data.MapFacility.OperatingConditionsInstance.
                    FirstT<BrightnessNeeded>();

            if (bNeed == null)
            {
                eData = default;
                return false;
            }

            var bSliderD = bNeed.GetLevelSliderData();
            bSliderD.Even = true;
            bSliderD.ShowItemContent = false;

            eData.NameColor = bSliderD.CurrentItemData.ContentColor;
            eData.Name = bSliderD.CurrentItemData.Content;
            eData.Score = bSliderD.CurrentUserData;
            eData.SliderData = bSliderD;
            eData.Icon = icons[1];
            eData.BgColor = bSliderD.CurrentItemData.BgColor;
            eData.GetTips = GetBrightnessTips;
            return true;
        }

        /// <summary>
        /// Same shape again for MinAreaNeeded, with icon 2 and the size tips.
        /// </summary>
        private bool TryGetSizeData(Organization data, out EnvironmentLevelPointUIElement.Data eData)
        {
            var bNeed = data.MapFacility.OperatingConditionsInstance.
                    FirstT<MinAreaNeeded>();

            if (bNeed == null)
            {
                eData = default;
                return false;
            }

            var bSliderD = bNeed.GetLevelSliderData();
            bSliderD.Even = true;
            bSliderD.ShowItemContent = false;

            eData.NameColor = bSliderD.CurrentItemData.ContentColor;
            eData.Name = bSliderD.CurrentItemData.Content;
            eData.Score = bSliderD.CurrentUserData;
            eData.SliderData = bSliderD;
            eData.Icon = icons[2];
            eData.BgColor = bSliderD.CurrentItemData.BgColor;
            eData.GetTips = GetSizeTips;
            return true;
        }

        /// <summary>
        /// Always returns true, and the rows go into datas. Each capacity index overwrites Name,
        /// NameColor and BgColor, so a row shows what its last index produced. Score keeps the last
        /// ScoreProvided seen from a non-crashed leader.
        /// </summary>
        private bool TryGetJobData(Organization data, List<EnvironmentLevelPointUIElement.Data> datas)
        {
            using (CollectionPool.GetCollectionScope<List<JobSlot>>(out var l))
            {
                data.GetLeaderJobSlots(l);

                foreach (var jobSlot in l)
                {
                    var eData = new EnvironmentLevelPointUIElement.Data();
                    eData.Icon = icons[3];
                    eData.Score = 0;
                    eData.SliderData = null;

                    var leaders = jobSlot.GetMembers();
                    // Example: capacity 2, with a working leader at index 0 and none at index 1.
                    // Index 1 sets the missing-staff name in the bad colour, but Score stays at
                    // ScoreProvided, so a positive value still gives the good background.
                    for (var i = 0; i < jobSlot.Capacity; i++)
                    {
                        if (leaders.TryGetValue(i, out var leader))
                        {
                            var state = leader.GetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress);
                            if (state == null || !state.isCrashes)
                            {
                                eData.Name = Framework.I18nMgr.GetText("岗位：") + jobSlot.GetJobSlotName();
                                eData.NameColor = ColorPlatteUtil.GlobalTable.KeyColor_good;
                                eData.Score = jobSlot.ScoreProvided;
                            }
                            else
                            {
                                eData.Name = jobSlot.GetJobSlotName() + Framework.I18nMgr.GetText("崩溃");
                                eData.NameColor = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                            }
                        }
                        else
                        {
                            eData.Name = Framework.I18nMgr.GetText("评分项目缺少职员", "缺少职员");
                            eData.NameColor = ColorPlatteUtil.GlobalTable.KeyColor_bad;
                        }

                        // The background follows the score, not the name. A positive score picks
                        // the good image colour at alpha 0.4, and zero or less picks the bad one.
                        eData.BgColor = eData.Score > 0
                                ? ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_good, 0.4f)
                                : ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_bad, 0.4f);
                        eData.GetTips = null;
                    }

                    datas.Add(eData);
                }
            }

            return true;
        }

        /// <summary>
        /// Fails when the facility, room or instance collection is missing, or when no furniture
        /// was counted.
        /// </summary>
        private bool TryGetFurnitureData(Organization data, out EnvironmentLevelPointUIElement.Data eData)
        {
            if (data?.MapFacility?.Room?.FurnitureInstances is not { } instances)
            {
                eData = default;
                return false;
            }

            using var dict = CollectionPool.GetCollectionScope<Dictionary<Furniture, int>>();
            foreach (var fI in instances)
            {
                // TryGetValue leaves count at 0 for an unseen type, so the first instance stores
                // 1.
                dict.Collection.TryGetValue(fI.furniture, out var count);
                count++;
                dict.Collection[fI.furniture] = count;
            }

            if (!dict.HasItem)
            {
                eData = default;
                return false;
            }

            eData.SliderData = null;
            eData.Score = 0;
            eData.Name = Framework.I18nMgr.GetText("专属家具加分");
            eData.NameColor = ColorPlatteUtil.GlobalTable.KeyColor_normal;
            eData.Icon = icons[4];
            eData.BgColor = ColorHelper.ReplateA(ColorPlatteUtil.GlobalTable.KeyColorImage_good, 0.4f);
            eData.GetTips = GetFurnitureTips;

            // Each type adds FloorToInt(LevelPoints × count). For example, LevelPoints 2 with
            // three instances adds 6. Types worth zero points are skipped.
            foreach (var (f, c) in dict.Collection.OrderByDescending(t => t.Key.organizationProperty.LevelPoints * t.Value))
            {
                if (f.organizationProperty.LevelPoints == 0) continue;
                eData.Score += Mathf.FloorToInt(f.organizationProperty.LevelPoints * c);
            }

            return true;
        }

        /// <summary>
        /// Each tips builder returns null when CanShowTips rejects the organization, or else fills
        /// a pooled UIOrganizationEnvironmentTips for its type. It reads GenericData when called,
        /// not when the row was built.
        /// </summary>
        private GameObject GetBeautifulTips()
        {
            if (!UIOrganizationEnvironmentTips.CanShowTips(GenericData, UIOrganizationEnvironmentTips.TipsType.Beautiful))
                return null;
            var tips = ObjectTable.GetUIDataInstanceComponment<UIOrganizationEnvironmentTips>();
            tips.SetData(GenericData, UIOrganizationEnvironmentTips.TipsType.Beautiful);
            return tips.gameObject;
        }

        private GameObject GetBrightnessTips()
        {
            if (!UIOrganizationEnvironmentTips.CanShowTips(GenericData, UIOrganizationEnvironmentTips.TipsType.Light))
                return null;
            var tips = ObjectTable.GetUIDataInstanceComponment<UIOrganizationEnvironmentTips>();
            tips.SetData(GenericData, UIOrganizationEnvironmentTips.TipsType.Light);
            return tips.gameObject;
        }

        private GameObject GetSizeTips()
        {
            if (!UIOrganizationEnvironmentTips.CanShowTips(GenericData, UIOrganizationEnvironmentTips.TipsType.Size))
                return null;
            var tips = ObjectTable.GetUIDataInstanceComponment<UIOrganizationEnvironmentTips>();
            tips.SetData(GenericData, UIOrganizationEnvironmentTips.TipsType.Size);
            return tips.gameObject;
        }

        private GameObject GetFurnitureTips()
        {
            if (!UIOrganizationEnvironmentTips.CanShowTips(GenericData, UIOrganizationEnvironmentTips.TipsType.Furniture))
                return null;
            var tips = ObjectTable.GetUIDataInstanceComponment<UIOrganizationEnvironmentTips>();
            tips.SetData(GenericData, UIOrganizationEnvironmentTips.TipsType.Furniture);
            return tips.gameObject;
        }
    }
}
