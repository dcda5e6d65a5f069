/*
 * Holds references to the texts, toggled roots and tween of a dispatch option tooltip. Other code
 * fills them in.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class DispatchOptionTips : MonoBehaviour
    {
        public TextMeshProUGUI conditionText;
        public GameObject hpRoot;
        public TextMeshProUGUI hpText;
        public GameObject moneyRoot;
        public TextMeshProUGUI moneyText;
        public TextMeshProUGUI succeedChanceText;
        public TweenPlayer tween;
    }
}
