/*
 * Debug panel whose slider overrides BGMTriggerModule.ovwImpression with the slider value,
 * truncated to int, while the panel is open. Closing clears the override back to null.
 */
using FrameworkNs;
using static ProjectSchoolNs.AudioNs.BGMManager;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class BGMDebugPanel : UIPanelBase
    {
        public Slider Control;

        public override void OpenPanel()
        {
            base.OpenPanel();
            Control.onValueChanged.RemoveAllListeners();
            Control.onValueChanged.AddListener(OnSetBGM);

            // Applies the slider's current value at once, because onValueChanged reports only
            // later changes. For example, 3.7 becomes 3.
            Module<BGMTriggerModule>.Instance.ovwImpression = (int) Control.value;
        }

        private void OnSetBGM(float arg0)
        {
            Module<BGMTriggerModule>.Instance.ovwImpression = (int) arg0;
        }

        public override void ClosePanel()
        {
            base.ClosePanel();
            Control.onValueChanged.RemoveAllListeners();
            Module<BGMTriggerModule>.Instance.ovwImpression = null;
        }
    }
}
