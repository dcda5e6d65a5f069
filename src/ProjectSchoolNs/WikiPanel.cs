/*
 * Wiki panel that opens on a named tab. OnEnable shows the tab group, and ShowPanel selects the
 * tab two frames later and may hide the group. In focus mode it waits two more frames and then
 * focuses that tab if it is still active.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class WikiPanel : UIPanelBase
    {
        public GameObject tabGroup;

        [SerializeField] private TabControl tabControl;

        protected override void OnEnable()
        {
            base.OnEnable();
            tabGroup.SetActive(true);
        }

        public void ShowPanel(string PanelName, bool showTagGroup = true)
        {
            Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
            {
                // The deferred call can run after the tab control is destroyed, and in that case
                // it stops here.
                if (!tabControl)
                {
                    return;
                }

                tabControl.SelectTab(PanelName);
                var tab = tabControl.GetCurrentSelectTab();

                tabGroup.SetActive(showTagGroup);

                if (tab && tab.isActiveAndEnabled && Singleton<FocusManager>.Instance.IsFocusMode)
                {
                    Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
                    {
                        if (!tab || !tab.isActiveAndEnabled)
                        {
                            return;
                        }

                        FocusUtil.TryFocusTarget(tab.gameObject);
                    });
                }
            });
        }
    }
}
