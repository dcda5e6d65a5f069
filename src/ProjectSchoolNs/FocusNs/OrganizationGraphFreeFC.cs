/*
 * Free-cursor counterpart of the organization graph controller that only handles folding. Each
 * Update while enabled, it finds the organization node UI at or above the object under the free
 * cursor. The fold binding is set up when that node has a fold toggle and shut down otherwise.
 * Clicking flips the toggle, and disabling shuts the binding down.
 */
using FrameworkNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    public sealed class OrganizationGraphFreeFC : FreeFocusFC
    {
        [SerializeField] private KeyConfigRef<ButtonKeyConfig> foldKCR;
        private IActionBindHandle<ButtonAB> foldABH;

        protected override void OnInitController()
        {
            base.OnInitController();
            foldABH = ReqActionBind<ButtonAB>(true);
            foldABH.ActionBind.Init(foldKCR);
            foldABH.ActionBind.OnClick += OnClickFold;
        }

        protected override void Update()
        {
            base.Update();

            // base.Update runs even while disabled; only the fold check is skipped.
            if (!isEnabled)
            {
                return;
            }

            var go = Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl
                .CurrentFocusedGameObject;

            var foldExist = false;

            if (go != null)
            {
                // GetComponentInParent searches the object itself and then its ancestors, so any
                // child element of a node finds that node.
                var nodeUI = go.transform.GetComponentInParent<Zennerix.OrganizationSystem.OrganizationNodeUIBase>();

                if (nodeUI != null)
                {
                    if (nodeUI.foldToggle != null)
                    {
                        foldExist = true;
                    }
                }
            }

            // Runs every frame, so the binding tracks the cursor as it moves across nodes.
            foldABH.SetupOrShutdown(foldExist);
        }

        protected override void OnDisableController()
        {
            base.OnDisableController();
            foldABH.Shutdown();
        }

        private void OnClickFold()
        {
            // The target is looked up again at click time instead of reusing Update's result, so
            // the click acts on whatever is under the cursor now.
            var go = Singleton<FocusManager>.Instance.FocusCursorUI.FreeFocusCursorControl
                .CurrentFocusedGameObject;

            if (go != null)
            {
                var nodeUI = go.transform.GetComponentInParent<Zennerix.OrganizationSystem.OrganizationNodeUIBase>();

                if (nodeUI != null)
                {
                    if (nodeUI.foldToggle != null)
                    {
                        nodeUI.foldToggle.isOn = !nodeUI.foldToggle.isOn;
                    }
                }
            }
        }
    }
}
