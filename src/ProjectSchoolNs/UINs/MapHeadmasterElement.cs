/*
 * A map marker for a friendly school. Its icon and background color come from the school's config,
 * and clicking selects the school's site in the dispatch panel. Each frame it updates the relation
 * icon and shows the selected state to match the panel's current selection.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.OtherForcesNs;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

namespace ProjectSchoolNs.UINs
{
    public class MapHeadmasterElement : MonoBehaviour
    {
        public Image icon;
        public Image BG;
        public Button button;
        public Image relationIcon;
        FriendlySchoolInstance school;

        public void SetData(FriendlySchoolInstance school)
        {
            this.school = school;
            icon.sprite = school.config.GetforceBossIcon;
            BG.color = school.config.studentSourcePieChartColor;
            button.onClick.AddListener(() => {
                UI_Main.Instance.dispatchPanel.SetSelectTarget(school.site);
            });
        }

        void Update() {
            // Takes the first stake level whose maxStake exceeds the relation. With maxStakes 20,
            // 50 and 100 and a relation of 35, the 50 level is chosen. If none exceeds it, line is
            // null and a null icon name is passed to GetSprite.
            var line = Module<OtherForcesModule>.Instance.config.stakeLevels.FirstOrDefault(l=>l.maxStake>school.config.Relation);
            relationIcon.sprite = SpriteTable.GetSprite(line?.icon);
            if (UI_Main.Instance.dispatchPanel.currentSelect == school.site)
            {
                // Calls OnSelect and OnDeselect with null event data every frame to drive the
                // button's visual state from the panel's selection.
                button.OnSelect(null);
            }
            else {
                button.OnDeselect(null);
            }
        }
    }
}
