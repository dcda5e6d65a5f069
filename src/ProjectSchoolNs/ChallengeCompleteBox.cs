/*
 * Popup showing a completion message and icon; the title argument is not displayed, and a null
 * sprite keeps the current icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ChallengeCompleteBox : MonoBehaviour
    {
        public Image IconSprite;
        public TextMeshProUGUI InfoMessage;

        public void SetData(string title, string infoMessage, Sprite spite)
        {
            InfoMessage.text = infoMessage;
            if (spite != null)
            {
                IconSprite.sprite = spite;
            }
        }

        /// <summary>
        /// Destroys the whole game object.
        /// </summary>
        public void Destory()
        {
            Object.Destroy(this.gameObject);
        }
    }
}
