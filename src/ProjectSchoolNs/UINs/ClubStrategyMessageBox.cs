/*
 * Content of the strategy chooser box. SetData fills a switch with the club's strategy categories,
 * starting on the one the court uses now. Every switch change calls SetStrategy, which shows that
 * strategy's preview, its proficiency, the strategy it beats, the strategy that beats it, and one
 * arrow row per required job. Nothing on the court changes until Apply commits the last strategy
 * shown.
 */
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.ClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class ClubStrategyMessageBox : MonoBehaviour
    {
        // 阵型界面
        public Image                  strategyPreviewBG;
        public Image                  strategyPreview;
        public Image            proficiencyImage;
        public TextMeshProUGUI  proficiencyText;
        public Image            betterThanIcon;
        public TextMeshProUGUI  betterThanText;
        public Image            worseThanIcon;
        public TextMeshProUGUI  worseThanText;
        public SettingElement_Switch   strategySwitch;
        public GameObject       lockedGO;
        public GameObject       unlockedGO;
        public RectTransform    jobElementContainer;
        public ClubMemberJobUIElement jobElementPrefab;
        
        SimpleElementContainer<ClubMemberJobUIElement> jobElementPool;
        IClubCourt              court;
        
        /// <summary>
        /// Runtime of the last strategy shown. Apply commits its category.
        /// </summary>
        IClubStrategyRuntime strategyRuntime;

        public void SetData(IClubCourt court)
        {
            this.court = court;
            
            var allStrategyCategoryRuntimes = court.Club.StrategyCategoryRuntimes;
            strategyPreviewBG.sprite = court.Club.ClubConfig.StrategyPreviewBG;
            // IndexOf gives -1 when the court's category is not in the club's list. If the lookup
            // in SetStrategy then gives null, it returns before drawing.
            var curStrategyRuntimeIndex = allStrategyCategoryRuntimes.IndexOf(court.StrategyCategoryRuntime);
            // Names come from each category's current runtime, in list order, so switch positions
            // match list indices in SetStrategy.
            strategySwitch.SetData(null, curStrategyRuntimeIndex,
                allStrategyCategoryRuntimes.Select(t=>t.GetStrategyRuntime().Name).ToArray(), SetStrategy);
            // Called directly to draw the starting selection, since the switch only reports later
            // changes.
            SetStrategy(curStrategyRuntimeIndex);
        }

        void SetStrategy(int index)
        {
            var allStrategyCategoryRuntimes = court.Club.StrategyCategoryRuntimes;
            strategyRuntime = allStrategyCategoryRuntimes.GetValueSafe(index)?.GetStrategyRuntime();
            if (strategyRuntime == null)
            {
                return;
            }
            if (strategyPreview)
            {
                strategyPreview.sprite = strategyRuntime.PreviewIcon;
            }
            var proficiency = strategyRuntime.Category.Proficiency;
            // Proficiency on a 0–100 scale drives the fill, and the text truncates it, so 45.7 is
            // shown as "45%".
            proficiencyImage.fillAmount = proficiency / 100;
            proficiencyText.text = ((int)proficiency) + "%";
            
            // "Better than" looks up the category this one beats through BetterThanId. "Worse
            // than" looks for a category that beats this one. If there is none, the text shows the
            // localized "none" text and the icon is cleared.
            Module<ClubModule>.Instance.TryGetStrategyCategoryRuntime(strategyRuntime.Category.BetterThanId, out var betterThan);
            betterThanText.text = betterThan != null ? betterThan.Name : Framework.I18nMgr.GetText("无");
            betterThanIcon.sprite = betterThan != null ? betterThan.Icon : null;
            Module<ClubModule>.Instance.TryGetBetterThanStrategyCategoryRuntime(strategyRuntime.Category.Id, out var worseThan);
            worseThanText.text = worseThan != null ? worseThan.Name : Framework.I18nMgr.GetText("无");
            worseThanIcon.sprite = worseThan != null ? worseThan.Icon : null;

            if (jobElementPool == null)
            {
                // Clears the container's existing children once, before the pool starts creating
                // rows in it.
                Helpers.DestroyAllChild(jobElementContainer);
                jobElementPool = new(AddExpandedElement);
            }

            using var scope = jobElementPool.InitVisibleElementByScope();
            foreach (var (jobType, requirementCount) in strategyRuntime.Jobs)
            {
                // One pooled row for each required job, pointing at the club's members for that
                // job type.
                scope.TakeOne().ShowArrow(court.Club, jobType);
            }
        }
        ClubMemberJobUIElement AddExpandedElement()
        {
            return Instantiate(jobElementPrefab, jobElementContainer);
        }

        /// <summary>
        /// Commits the category of the last strategy shown. Moving the switch alone only changes
        /// the preview.
        /// </summary>
        public void Apply()
        {
            court.SetStrategyCategoryRuntime(strategyRuntime.Category);
        }
    }

}
