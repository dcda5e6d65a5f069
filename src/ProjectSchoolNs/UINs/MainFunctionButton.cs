/*
 * Links a tab title to a UI panel: opening the tab clears the UI state stack and pushes the panel,
 * and closing the panel switches the tab off.
 */
using ProjectSchoolNs.RedPointNs;
using UnityEngine;
using FrameworkNs.UINs;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class MainFunctionButton : MonoBehaviour
    {
        private UIPanelBase panel;
        [SerializeField]
        private TabTitle tabTitle;
        public TabTitle TabTitle => tabTitle;
        public RedPointDisplay RedPointDisplay;
        public UIPanelBase Panel
        {
            get => panel;
            set
            {
                // Assigning the same panel again returns early, so its close listener is not added
                // twice; a new panel takes the listener over from the old one.
                if (panel == value)
                {
                    return;
                }
                // Unity's bool check treats a destroyed panel as missing.
                if (panel)
                {
                    panel.OnClose.RemoveListener(OnClosePanel);
                }
                panel = value;
                if (panel)
                {
                    panel.OnClose.AddListener(OnClosePanel);
                }
            }
        }

        private void Awake()
        {
            if (tabTitle)
            {
                tabTitle.Events.OnOpened.AddListener(OnTabTitleOpened);
            }

        }
        private void OnTabTitleOpened()
        {
            if (panel == null)
            {
                return;
            }
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(panel);
        }
        private void OnDestroy()
        {
            if (panel != null)
            {
                panel.OnClose.RemoveListener(OnClosePanel);
            }
        }
        private void OnClosePanel()
        {
            if (tabTitle)
            {
                tabTitle.IsOn = false;
            }
        }
    }
}
