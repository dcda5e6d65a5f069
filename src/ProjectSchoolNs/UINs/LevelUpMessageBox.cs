/*
 * Builds the reward panel shown after levelling up. SetData walks every level from starLevel up
 * to, but not including, endLevel. It adds an icon for each unlocked facility, organization and
 * visible furniture, and sums each level's base fund; a final block shows that total. Organization
 * and furniture icons get tip callbacks that create detail tips on demand, while facility icons
 * get none.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class LevelUpMessageBox : CommonMessageBox
    {
        [SerializeField] Transform rewardRoot;

        private SimpleElementContainer<SimpleContentUI> currencyRewards;

        public void SetData(int starLevel, int endLevel)
        {
            // The container, built from the CommonRewardBlockV2 prefab, is created once and reused
            // by every SetData call.
            currencyRewards ??=
                new SimpleElementContainer<SimpleContentUI>(ObjectTable.GetUIPrefab<SimpleContentUI>(
                    "CommonRewardBlockV2"), rewardRoot);

            using var _ = currencyRewards.InitVisibleElementByScope();
            var reward = 0;
            // For starLevel 3 and endLevel 5, indices 3 and 4 are read, so both tables must cover
            // endLevel − 1. When starLevel ≥ endLevel no level is read, the total stays 0 and only
            // the fund block appears.
            for (int i = starLevel; i < endLevel; i++)
            {
                var unlockElement = SchoolLoopConfig.GlobalConfig.LvUnlockConfig[i];
                var lvObj = SchoolLoopConfig.GlobalConfig.lvTable[i];
                // Each processed level's base fund adds to the total: funds of 100 and 200 for two
                // levels show as AddOrMinus(300).
                reward += lvObj.GetBaseFund();
                if (unlockElement.UnlockFacility != null)
                {
                    foreach (var facility in unlockElement.UnlockFacility.facilityGroup)
                    {
                        if (facility == null)
                        {
                            continue;
                        }

                        //设施
                        var element = _.TakeOne(true);
                        element.SetData(null, facility.Icon);
                        // Assigned null explicitly so that no earlier callback stays attached to a
                        // reused element.
                        element.tips.getTipsObject=null;
                    }
                }

                if (unlockElement.UnlockOrganization != null)
                {
                    foreach (var item in unlockElement.UnlockOrganization)
                    {
                        if (item == null)
                        {
                            continue;
                        }
                        //设施
                        var element = _.TakeOne(true);
                        element.SetData(null, item.GetIcon(false));
                        element.tips.getTipsObject = OnGetNewFacilityTips;
                        // The local function captures this iteration's item, so each tip describes
                        // its own organization and building.
                        GameObject OnGetNewFacilityTips()
                        {
                            var unit = ObjectTable.GetUIDataInstanceComponment<FacilityDetailTips>(
                                nameof(FacilityDetailTips), UILayer.MiddleUI, null);
                            var building = item.BuildFacility.facility;
                            unit.SetData(new OrganizationBuilder.OrganzationBuildConfig
                            {
                                templeteOrganization = item,
                                templeteFacility = building,
                            });
                            return unit.gameObject;
                        }
                    }

                    
                }

                if (unlockElement.UnlockPlaceableId != null)
                {
                    foreach (var id in unlockElement.UnlockPlaceableId.Ids)
                    {

                        Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(id,
                            out PlaceableBase curfurniture);

                        // Missing templates and furniture whose panel type is hidden get no icon.
                        if (curfurniture == null ) continue;

                        if (curfurniture.uIPanelType == PlaceableBase.UIPanelType.hidden) continue;
                        var element = _.TakeOne(true);
                        element.SetData(null, curfurniture.icon);
                        element.tips.getTipsObject = OnGetNewFurnitureTips;
                        GameObject OnGetNewFurnitureTips()
                        {
                            var unit = ObjectTable.GetUIDataInstanceComponment<FurnitureDetialTips>(
                                nameof(FurnitureDetialTips), UILayer.MiddleUI, null);
                            // The template is cast to Furniture for the tip; a template of another
                            // type yields null here.
                            Furniture furniture = curfurniture as Furniture;
                            unit.SetData(furniture);
                            return unit.gameObject;
                        }
                    }
                }
            }

            //奖金
            var fundElement = _.TakeOne(true);
            fundElement.SetData(TextUtil.AddOrMinus(reward), SpriteTable.GetSprite("I_icon_reminderMoney_00"));
            fundElement.tips.getTipsObject = OnGetMoneyTips;
            // By the time the tip is built, reward holds the finished total over all levels.
            GameObject OnGetMoneyTips()
            {
                return TipsUtility.GetTextTips(TextUtil.AddOrMinus(reward));
            }

            InfoMessage.text = Framework.I18nMgr.GetText("教育局奖金已发放！");
        }

    }
}
