/*
 * Fills one labelled segment of a level slider with a background colour, an optional title, an
 * icon that is shown only when a sprite is given, and an optional subtitle.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class LevelSliderElement : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text titleTxt;
        [SerializeField]
        private Image backgroundImg;
        [SerializeField]
        private Image iconImg;
        [SerializeField]
        private GameObject subTitleGo;
        [SerializeField]
        private TMP_Text subtitleTxt;

        public void SetData(Color background, string title, bool showTitle)
        {
            // With showTitle false, the text is cleared rather than the title object being hidden.
            titleTxt.text = showTitle ? title : "";
            backgroundImg.color = background;
        }
        public void SetIcon(Sprite sprite)
        {
            if (iconImg == null) return;
            // A null sprite hides the icon object, and a missing Image is simply ignored.
            iconImg.gameObject.SetActive(sprite != null);
            iconImg.sprite = sprite;
        }
        public void SetSubTitle(bool showSubTitle, string subtitle)
        {
            // The subtitle container and its text are each optional, so either one can be absent
            // from the prefab.
            if (subTitleGo)
            {
                subTitleGo.SetActive(showSubTitle);
            }
            if (subtitleTxt)
            {
                subtitleTxt.text = subtitle;
            }
        }
    }
}
