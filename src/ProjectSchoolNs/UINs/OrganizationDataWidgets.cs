/*
 * UI widgets that render organization data: a stress panel redrawn every frame, a student council
 * auto-join toggle, a club recommendation list and a class grade block with four performance
 * sliders. Each derives from a data-binding base and gets its data through RefreshUI or SetData.
 * Null data returns early and leaves the widget as it was.
 */
using System.Linq;
using FrameworkNs;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// Shows the stress an organization bears and gives; it is hidden unless some job slot is a
    /// regulator.
    /// </summary>
    public class OrganizationStressWeight : DataUIBase<Organization>
    {
        [SerializeField] private TMPro.TextMeshProUGUI upperStressCounter;
        [SerializeField] private Button upperCounterBG;
        [SerializeField] private TMPro.TextMeshProUGUI currentStressCounter;
        [SerializeField] private Button currentStressCounterBG;
        [SerializeField] private GameObject parentRoot;
        [SerializeField] private GameObject giveRoot;
        /// <summary>
        /// Passed to the organization's stress calculations on each refresh and read back
        /// afterwards, so the same two instances are reused every frame.
        /// </summary>
        private ValueModifier bearStress = new ValueModifier();
        private ValueModifier giveStress = new ValueModifier();
        private ColorBlock cacheColorBlock;
        /// <summary>
        /// Set on the first full refresh, so the original button colours are cached only once,
        /// before any warning colour is applied.
        /// </summary>
        bool init;

        private void Update()
        {
            // Redrawn every frame because stress values change without any event this widget
            // listens to.
            RefreshUI();
        }

        protected override void RefreshUI(Organization data)
        {
            if (data == null) return;
            // Once the object is deactivated, Unity stops calling its Update, so this per-frame
            // redraw halts until the object is made active again.
            if (!data.JobSlotDict.Values.Any(j => j.isRegulator))
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);

            data.CalculateBearStress(bearStress);
            data.CalculateGiveStress(giveStress);

            if (giveRoot)
            {
                giveRoot.SetActive(data.DisplayGiveStress);
            }

            if (upperStressCounter)
            {
                // Follows the global GenericData switch. It shows the give-stress surplus with no
                // decimals, or a localized placeholder when the switch is off.
                upperStressCounter.text = GenericData.DisplayGiveStress
                        ? giveStress.abilitySurplus.ToString("0")
                        : Framework.I18nMgr.GetText("无");
            }

            if (currentStressCounter)
            {
                // Rounded with no decimals; for example, a borne difficulty of 12.4 against an
                // ability of 15 reads "12/15".
                currentStressCounter.text = bearStress.Difficulty.ToString("0") + "/" + bearStress.Ability.ToString("0");
            }

            if (!init)
            {
                init = true;
                // Stores the original background colours once so a recovered state can restore
                // them; if both buttons exist, the current-stress button's colours are kept.
                if (upperCounterBG) cacheColorBlock = upperCounterBG.colors;
                if (currentStressCounterBG) cacheColorBlock = currentStressCounterBG.colors;
            }

            if (currentStressCounter && currentStressCounterBG)
            {
                // A surplus of exactly zero still counts as normal. Only a negative surplus turns
                // the text white and the background to the bad colour, and a normal state restores
                // the cached colour.
                var isNormal = bearStress.abilitySurplus >= 0;
                currentStressCounter.color = isNormal ? ColorPlatteUtil.GlobalTable.KeyColor_normal : Color.white;
                var colorBlock = currentStressCounterBG.colors;
                colorBlock.normalColor = isNormal ? cacheColorBlock.normalColor : ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                currentStressCounterBG.colors = colorBlock;
            }

            if (upperStressCounter && upperCounterBG)
            {
                // When give stress is hidden the upper counter never shows the warning colour;
                // otherwise it follows the surplus of borne stress.
                var isNormal = !GenericData.DisplayGiveStress || bearStress.abilitySurplus >= 0;
                upperStressCounter.color = isNormal ? ColorPlatteUtil.GlobalTable.KeyColor_normal : Color.white;
                var colorBlock = upperCounterBG.colors;
                colorBlock.normalColor = isNormal ? cacheColorBlock.normalColor : ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                upperCounterBG.colors = colorBlock;
            }
        }
    }

    public class StudentCouncilWidgetUI : DataUIBase<StudentCouncilWidget>
    {
        [SerializeField] private SimpleToggleOrgWidgetUI autoJoinToggle;

        protected override void RefreshUI(StudentCouncilWidget data)
        {
            if (data == null) return;
            // Re-binds the toggle on every refresh with the current value and a setter that writes
            // straight back to the widget data.
            autoJoinToggle.SetData(Framework.I18nMgr.GetText("自动加入成员"), data.AutoRecruitMember,
                    b => data.AutoRecruitMember = b);
        }
    }

    public class RecommendDataWidget : DataUIBase<ProjectSchoolNs.ClubNs.ClubWidget>
    {
        [SerializeField] private Transform contentRoot;
        [SerializeField] private StudentRecommendChangedUIWidget elementPrefab;
        private SimpleElementContainer<StudentRecommendChangedUIWidget> elements;

        protected override void RefreshUI(ProjectSchoolNs.ClubNs.ClubWidget data)
        {
            if (data == null) return;
            // Created lazily on the first refresh, from the serialized prefab and root.
            elements ??= new SimpleElementContainer<StudentRecommendChangedUIWidget>(elementPrefab, contentRoot);

            // Each refresh takes one pooled element per member inside this scope.
            using (var scope = elements.InitVisibleElementByScope())
            {
                // Members are listed highest recommendation first; the floored value is passed as
                // both arguments.
                foreach (var m in data.MemberDict.Values.OrderByDescending(t => t.ability.recommendPoint))
                {
                    // Flooring drops the fraction; for example, a recommend point of 7.9 is passed
                    // as 7.
                    var p = Mathf.FloorToInt(m.ability.recommendPoint);
                    scope.TakeOne().SetData(m, p, p);
                }
            }
        }
    }

    public class UIOrganizationGradeDataWidget : UIInfoWidget<Organization>
    {
        public PerformanceSlider culture;
        public PerformanceSlider science;
        public PerformanceSlider arts;
        public PerformanceSlider sports;

        public override void SetData(Organization data)
        {
            base.SetData(data);
            // Only classes carry performance; for other organizations the sliders keep whatever
            // values they last held.
            if (data is Class)
            {
                var classData = (Class)data;
                if (classData.Performance != null)
                {
                    science.Value = classData.Performance.Science;
                    culture.Value = classData.Performance.Culture;
                    arts.Value = classData.Performance.Arts;
                    sports.Value = classData.Performance.Sports;
                }
                else
                {
                    // A class without performance data shows all four sliders at zero.
                    science.Value = 0;
                    culture.Value = 0;
                    arts.Value = 0;
                    sports.Value = 0;
                }
            }
        }
    }
}
