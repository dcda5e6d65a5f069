/*
 * Starts a speech mini game on the given graph and follows OnSpeechClose when it ends.
 */
using FrameworkNs;
using ProjectSchoolNs.MiniGameNs.SpeechGameNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    internal class SpeechNodeV2 : MissionActionNode
    {
        public MissionActionLink OnSpeechClose;
        public MissionGrph speechDarft;


        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // Subscribing first catches an end raised during StartSpeech. A failed start calls the
            // handler directly, which unsubscribes and follows the link.
            FrameworkNs.Module<SpeechModule>.Instance.OnSpeechEnd += OnSpeechEnd;
            if (!FrameworkNs.Module<SpeechModule>.Instance.StartSpeech(this.speechDarft))
            {
                this.OnSpeechEnd();
            }
        }

        private void OnSpeechEnd()
        {
            FrameworkNs.Module<SpeechModule>.Instance.OnSpeechEnd -= OnSpeechEnd;
            TryActionConnectNode("OnSpeechClose");
        }
    }
}
