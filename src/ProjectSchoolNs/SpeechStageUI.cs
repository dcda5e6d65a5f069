/*
 * Shows one step of the speech progress row: Awake resets it to unentered with its label visible,
 * Enter shows the highlight, and Finish swaps the highlight for the finish mark and hides the
 * label.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using FrameworkNs.UtilitiesNs;

namespace ProjectSchoolNs
{
    public class SpeechStageUI : MonoBehaviour
    {
        public TextMeshProUGUI text;
        public GameObject enterBackground;
        public Image finishMark;

        void Awake()
        {
            this.finishMark.gameObject.SetActive(false);
            this.enterBackground.SetActive(false);

            // The label is optional; steps without one only toggle the background and mark.
            if (this.text)
            {
                this.text.gameObject.SetActive(true);
            }
        }

        public void Enter()
        {
            this.enterBackground.SetActive(true);
        }

        public void Finish()
        {
            this.enterBackground.SetActive(false);
            this.finishMark.gameObject.SetActive(true);

            if (this.text)
            {
                this.text.gameObject.SetActive(false);
            }
        }
    }
}
