/*
 * Drives a clickable fire alert: pressing it focuses the fire, makes the build panel the only open
 * state and opens its furniture page filtered to the fire-control furniture type from the facility
 * service config.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.LiveNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class FireWarning : MonoBehaviour
    {
        public TextMeshProUGUI magnitudeText;
        private Button btn;

        private void Awake()
        {
            btn = GetComponent<Button>();
            btn.onClick.AddListener(OnClickFocus);
        }

        private void OnClickFocus()
        {
            Module<DisasterModule>.Instance.FireModule.Focus();
            // Popping everything before pushing leaves the build panel as the only state; if it is
            // already current the stack is left alone.
            if (UI_Main.Instance.currentState != UI_Main.Instance.BuildPanel)
            {
                UI_Main.Instance.PopAllStates();
                UI_Main.Instance.PushState(UI_Main.Instance.BuildPanel);
            }

            // The page is switched first so the furniture build panel is the one showing when the
            // filter is applied.
            UI_Main.Instance.BuildPanel.SetPage("家具面板");
            UI_Main.Instance.furnitureBuildPanel.SelectTypeFilter(Module<FacilityServiceModule>.Instance.Config.fireControl);
        }

        public void SetData()
        {
            magnitudeText.text = Framework.I18nMgr.GetText("正在发生火灾");
        }
    }
}
