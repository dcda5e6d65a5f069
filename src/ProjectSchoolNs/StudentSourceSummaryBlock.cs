/*
 * One row of the exam summary for a student source. It converts the pass count into a rate and
 * picks the matching exam level. It then applies that level's relation reward to the player's
 * stake and shows the old and new stake with colours, trend arrows and a stake-tier icon. SetData
 * changes the source's stake, so each call applies the reward again.
 */
using FrameworkNs.UtilitiesNs;
using Helpers2;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.UINs;
using TMPro;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class StudentSourceSummaryBlock : MonoBehaviour
    {
        public Image icon;
        public TextMeshProUGUI nameText;
        public SampleSlider relationSlider;
        public TextMeshProUGUI examResultText;
        public TextMeshProUGUI oldRelationText;
        public TextMeshProUGUI newRelationText;
        public Image increaseIcon;
        public Image decreaseIcon;
        public Image stakeIcon;

        public void SetData(StudentSourceInstance studentSource,  int passCount, int totalCount)
        {
            icon.sprite = studentSource.config.characterPost;
            nameText.text = studentSource.config.siteNameI18n.GetText();

            // Integer counts are cast so the rate is fractional: 3 passes out of 4 gives 0.75.
            float passRate = (float)passCount / totalCount;
            var config = studentSource.config;
            // Picks the last level in the array whose minPassRate the rate meets. With minimums 0,
            // 0.5 and 0.8, a rate of 0.6 gives index 1. A missing array or no match gives -1.
            var levelIdx = config.examLevels?.LastIndexOf(el => passRate >= el.minPassRate) ?? -1;
            if (levelIdx < 0)
            {
                // With no matching level the block keeps its text, slider and icons from before.
                return;
            }
            // The level index also selects the global result text and its colour key.
            examResultText.text = StudentSourceGlobalConfig.instance.examResultText[levelIdx].GetText();
            examResultText.color = ColorPlatteUtil.GlobalTable.GetKeyColorText(levelIdx);

            var examLevel = studentSource.config.examLevels[levelIdx];
            var oldStake = studentSource.playerStake;
            oldRelationText.text = oldStake.PercentNoSignInt().ToString();
            // The colour key is the stake divided by 0.2 and truncated, so a stake of 0.45 uses
            // key 2.
            oldRelationText.color = ColorPlatteUtil.GlobalTable.GetKeyColorText((int)(oldStake / 0.2f));
            // The slider shows the stake before the reward is applied; its value is moved to the
            // new stake afterwards.
            relationSlider.SetValue(oldStake, false);

            // A positive reward adds stake, a negative one removes it, and zero leaves it as it
            // is.
            var delta = examLevel.relationReward;
            if (delta > 0)
            {
                studentSource.PlayerInvestStake(delta);
            }
            else if (delta < 0)
            {
                studentSource.PlayerLoseStake(delta);
            }
            var newRelation = studentSource.playerStake;
            newRelationText.text = newRelation.PercentNoSignInt().ToString();
            newRelationText.color = ColorPlatteUtil.GlobalTable.GetKeyColorText((int)(newRelation / 0.2f));
            relationSlider.value = newRelation;
            // Only one trend arrow shows, and neither shows when the stake is unchanged.
            decreaseIcon.gameObject.SetActive(oldStake > newRelation);
            increaseIcon.gameObject.SetActive(oldStake < newRelation);

            // Uses the first tier whose maxStake is above the new stake. LINQ First throws if no
            // tier is above it.
            var stakeLevel = StudentSourceGlobalConfig.instance.stakeLevels.First(l => l.maxStake > newRelation);
            stakeIcon.sprite = SpriteTable.GetSprite(stakeLevel.icon);
        }

    }
}
