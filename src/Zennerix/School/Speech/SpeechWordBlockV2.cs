/*
 * Holds references to the title, tips, description, image, button, vote text and top-vote mark of
 * one speech word block. Both pointer handlers have empty bodies, so hovering over the block
 * changes nothing in this code.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Zennerix.School.Speech
{
    public class SpeechWordBlockV2 : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public TextMeshProUGUI title;
        public TipsBlock tips;
        public TextMeshProUGUI description;

        public Image post;
        public Button button;
        public GameObject topVoteMark;

        public TextMeshProUGUI vote;

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }
    }
}
