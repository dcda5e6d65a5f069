/*
 * Makes a button open the uniform widget panel for the widget given to SetData. The panel is shown
 * on the top UI layer with a mask and pushed onto the main UI state stack.
 */
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class UniformWidgetUI : MonoBehaviour
    {
        public Button Button;
        private ProjectSchoolNs.OrganizationalNs.UniformWidget uniformWidget;

        private void Awake()
        {
            if (Button == null)
            {
                return;
            }
            // Creates the click event if it is missing so the listener can be added.
            if (Button.onClick == null)
            {
                Button.onClick = new Button.ButtonClickedEvent();
            }
            Button.onClick.AddListener(OpenPanel);
        }

        public void SetData(ProjectSchoolNs.OrganizationalNs.UniformWidget uniformWidget)
        {
            this.uniformWidget = uniformWidget;
        }

        /// <summary>
        /// Passes the stored widget as it is, so SetData should be called before the first click.
        /// </summary>
        private void OpenPanel()
        {
            UniformWidgetPanel uniformWidgetPanel = Zennerix.ObjectTable.GetUIDataInstanceComponment<UniformWidgetPanel>("UniformWidgetPanelV2", UILayer.TopUI);
            uniformWidgetPanel.SetData(uniformWidget);
            uniformWidgetPanel.needMask = true;
            UI_Main.Instance.PushState(uniformWidgetPanel);
        }
    }
}
