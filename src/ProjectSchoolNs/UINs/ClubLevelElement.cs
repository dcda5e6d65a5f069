/*
 * Draws one club level row. The label and icon come from the zero-based level. An unlocked row
 * lists that level's rewards and one bar for each strategy category that unlocks a strategy at
 * that level. A locked row shows a purple upgrade condition built from the match spot name at
 * Level - 1 plus the rank-1 text.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ProjectSchoolNs.UINs
{
    public class ClubLevelElement : DataUIBase<ClubLevelElementContext?>
    {
        [SerializeField] private TMP_Text levelText;

        [SerializeField] private Image levelIcon;
        [SerializeField] private GameObject unlockLevelGo;
        [SerializeField] private GameObject lockGo;
        [SerializeField] private GameObject contentGo;
        [SerializeField] private TMP_Text lockTxt;
        [SerializeField] private Transform unlockStrategyRoot;
        [SerializeField] private Transform unlockRoot;

        

        protected override void RefreshUI(ClubLevelElementContext? context)
        {
            if (!context.HasValue)
            {
                return;
            }

            var data = context.Value;
            var clubModule = Module<ClubModule>.Instance;
            var matchedConfig = clubModule.config.matchSpots;
            // The level is shown plus one, so Level 0 reads as 1.
            levelText.text = Framework.I18nMgr.GetText("等级") + (data.Level + 1);


            levelIcon.sprite = clubModule.config.levelIcons[data.Level];

            
            unlockLevelGo.SetActive(data.Unlock);
            
            // Old reward and strategy children are removed on every refresh so a reused row does
            // not stack items.
            Helpers.DestroyAllChild(unlockRoot);
            Helpers.DestroyAllChild(unlockStrategyRoot);
            if (data.Unlock)
            {
                lockGo.SetActive(false);
                contentGo.SetActive(true);

                if (CollectionUtility.IsNotNullOrEmpty(data.Rewards))
                {
                    foreach (var reward in data.Rewards)
                    {
                        reward.CreateUIItem(unlockRoot, "CommonRewardBlock");
                    }
                }
                foreach (var categoryRuntime in data.Club.StrategyCategoryRuntimes)
                {
                    // A category adds a bar only when GetUnlockStrategy returns a strategy for
                    // this level.
                    var strategy = categoryRuntime.GetUnlockStrategy(data.Level);
                    if (strategy!=null)
                    {
                        var ins = ObjectTable.GetUIDataInstanceComponment<ClubUnlockStrategyBar>(parent:unlockStrategyRoot);
                        ins.SetData(strategy);
                    }

                }



                return;
            }

            lockGo.SetActive(true);
            contentGo.SetActive(false);
            // A locked row for Level 2, shown as 3, names matchSpots[1].
            var matchSpotNameInfo =  matchedConfig[data.Level - 1].nameI18n.GetText() +
                TextTable.GetRankText(1);
            matchSpotNameInfo = "<color=#C85AB4>" + matchSpotNameInfo + "</color>";
            var lockLText = Framework.I18nMgr.GetFormartText("社团等级升级条件",
                "当比赛排名达到{0}时升级" , matchSpotNameInfo);
            lockTxt.text = lockLText;


        }
    }
}
