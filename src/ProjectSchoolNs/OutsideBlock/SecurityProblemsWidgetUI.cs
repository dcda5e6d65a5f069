/*
 * Binds a widget to one SecurityProblems. The slider follows evidenceProgress every frame, and
 * each state change calls Refresh, which also decides whether reporting is possible. Its buttons
 * either open the evidence panel for the bound problem or start a report.
 */
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using Zennerix;

namespace ProjectSchoolNs.OutsideBlock
{
    /// <summary>
    /// 校外治安问题的检视块：显示取证进度，打开取证面板派人取证，证据足够且空闲时可举报
    /// </summary>
    public class SecurityProblemsWidgetUI : MonoBehaviour
    {
        public Slider EvidenceSlider;
        public Button EvidenceBtn;
        public Button InformBtn;
        public SecurityProblems securityProblems;

        public void SetData(SecurityProblems securityProblems)
        {
            // Unsubscribes from the previous problem so that it stops refreshing this widget.
            if (this.securityProblems != null)
            {
                this.securityProblems.onStateChange -= Refresh;
            }

            this.securityProblems = securityProblems;
            securityProblems.onStateChange += Refresh;
            // Removing before adding keeps repeated SetData calls from stacking click listeners.
            EvidenceBtn.onClick.RemoveListener(OpenEvidencePanel);
            EvidenceBtn.onClick.AddListener(OpenEvidencePanel);
            InformBtn.onClick.RemoveListener(Inform);
            InformBtn.onClick.AddListener(Inform);
            Refresh();
        }

        private void Update()
        {
            // Polled every frame because Refresh runs only on state changes, so the slider keeps
            // moving between them.
            if (securityProblems != null)
            {
                EvidenceSlider.value = securityProblems.evidenceProgress;
            }
        }

        private void Refresh()
        {
            EvidenceSlider.value = securityProblems.evidenceProgress;
            // Reporting needs enough evidence (CanInform), no report already running and the idle
            // state.
            InformBtn.interactable = securityProblems.CanInform && !securityProblems.IsInforming.value
                                     && securityProblems.state == SecurityProblems.State.idle;
        }

        private void OpenEvidencePanel()
        {
            var panel = ObjectTable.GetUIDataInstanceComponment<EvidencePanel>("EvidencePanel", UILayer.MiddleUI);
            panel.SetData(securityProblems);
            panel.OpenPanel();
        }

        private void Inform()
        {
            securityProblems.StartInform();
            // Refreshed at once, so the button is disabled without waiting for a state event.
            Refresh();
        }

        private void OnDestroy()
        {
            // Unsubscribes so the problem no longer calls Refresh on a destroyed widget.
            if (securityProblems != null)
            {
                securityProblems.onStateChange -= Refresh;
            }
        }
    }
}
