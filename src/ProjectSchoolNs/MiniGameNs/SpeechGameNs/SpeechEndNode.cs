/*
 * Closes the speech minigame. It destroys the live speech panel, opens the end summary UI on the
 * top UI layer, and hooks the summary's close button. Clicking it activates OnSpeechEnd and tells
 * the speech module the speech is complete.
 */
using FrameworkNs;
using Zennerix;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Events;
using XNode;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    class SpeechEndNode : MissionActionNode
    {
        public MissionActionLink OnSpeechEnd;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var panel = SpeechPanel.Instance;
            if (panel != null && panel.gameObject != null)
            {
                Helpers.DestroySelf(panel.gameObject);
            }

            // SetAsLastSibling makes the summary draw above the other top-layer UI.
            var summerUI = Transform.Instantiate(ObjectTable.GetUIData(nameof(SpeechEnd)), Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI));
            summerUI.transform.SetAsLastSibling();

            SpeechEnd.Instance.SetData(panel);
            SpeechEnd.Instance.closeButton.button.onClick.AddListener(End);
        }

        private void End()
        {
            Activate(nameof(OnSpeechEnd));
            // Removing the listener stops a later click from ending the speech a second time.
            SpeechEnd.Instance.closeButton.button.onClick.RemoveListener(End);
            Module<SpeechModule>.Instance.NotifySpeechCompleted();
        }
    }
}
