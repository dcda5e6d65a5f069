/*
 * Shows a dispatch task's HP as an image fill and a whole-number label. Update re-reads the value
 * every frame once SetData has supplied a task.
 */
using ProjectSchoolNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.DispatchNs
{
    public class DispatchEventMessageBox : MonoBehaviour
    {
        public Image character;
        public Image hp;
        public TextMeshProUGUI hpText;

        public RectTransform effectRoot;
        public GameObject effectPrefab;

        DispatchTask task;

        public void SetData(DispatchTask task)
        {
            this.task = task;
        }

        void Update()
        {
            if (task != null)
            {
                SetHP(false);
            }
        }

        void SetHP(bool animate)
        {
            // Negative HP shows as 0, and the fill assumes a scale of 100. For example, hp 45
            // gives a fill of 0.45 and the text "45".
            float hp = Mathf.Max(0, task.hp);
            this.hp.fillAmount = hp / 100f;
            hpText.text = hp.ToString("0");
        }
    }
}
