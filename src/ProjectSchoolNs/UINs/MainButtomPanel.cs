/*
 * Bottom bar of main function buttons. On Start each button is tied to its panel from UI_Main, and
 * the build button's red point gets the build panel's names. While the bar is enabled, the
 * research and dispatch buttons are shown only while their functions are unlocked, and they update
 * on each unlock change.
 */
using ProjectSchoolNs.DispatchNs;
using UnityExtensions;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class MainButtomPanel : UIPanelBase
    {
        [SerializeField]
        private FlyToTarget flyToTargetPrefab;
        [SerializeField]
        private MainFunctionButton buildBtn;
        [SerializeField]
        private MainFunctionButton courseBtn;
        [SerializeField]
        private MainFunctionButton organizationBtn;
        [SerializeField]
        private MainFunctionButton researchBtn;
        [SerializeField]
        private MainFunctionButton dispatchBtn;
        [SerializeField]
        private MainFunctionButton bagBtn;

        /// <summary>
        /// Exposes the inspector-assigned fly-to-target prefab to other code.
        /// </summary>
        public FlyToTarget FlyToTargetPrefab => flyToTargetPrefab;
        protected override void Start()
        {
            base.Start();
            buildBtn.Panel = UI_Main.Instance.BuildPanel;
            courseBtn.Panel = UI_Main.Instance.CoursePanel;
            organizationBtn.Panel = UI_Main.Instance.OrganizationPanel;
            researchBtn.Panel = UI_Main.Instance.technologyPanel;
            dispatchBtn.Panel = UI_Main.Instance.dispatchPanel;
            bagBtn.Panel = UI_Main.Instance.schoolBag;


            buildBtn.RedPointDisplay.SetFullNames(UI_Main.Instance.BuildPanel.GetRedPointFullNames());
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Module<TechnologyModule>.Instance.ResearchFunction.OnChanged += OnFunctionStateChanged;
            Module<DispatchModule>.Instance.DispatchFunction.OnChanged += OnFunctionStateChanged;
            // Applied once now, since the unlock state may have changed while the bar was disabled
            // and unsubscribed.
            OnFunctionStateChanged();
        }

        private void OnFunctionStateChanged()
        {
            researchBtn.gameObject.SetActive(Module<TechnologyModule>.Instance.ResearchFunction.IsUnlock);
            dispatchBtn.gameObject.SetActive(Module<DispatchModule>.Instance.DispatchFunction.IsUnlock);
        }

        protected override void OnDisable()
        {
            // Unsubscribing here mirrors OnEnable, so enabling the bar again does not add
            // duplicate handlers.
            Module<TechnologyModule>.Instance.ResearchFunction.OnChanged -= OnFunctionStateChanged;
            Module<DispatchModule>.Instance.DispatchFunction.OnChanged -= OnFunctionStateChanged;
            base.OnDisable();
        }
    }
}
