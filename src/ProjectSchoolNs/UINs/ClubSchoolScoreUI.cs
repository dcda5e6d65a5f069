/*
 * Holds inspector-set references for one school score row: title, score image and text, and a
 * better marker.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class ClubSchoolScoreUI : MonoBehaviour
    {
        public TMP_Text TitleTxt;
        public Image ScoreImg;
        public TMP_Text ScoreTxt;
        public Image BetterIcon;
        public UI_Shape BetterBG;
    }
}
