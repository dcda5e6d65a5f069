/*
 * Holds the text and tween used by a facility area tip.
 */
using TMPro;
using UnityEngine;
using UnityExtensions.Tween;

class FacilityAreaTips : MonoBehaviour
{
    public TextMeshProUGUI text;
    public TweenPlayer     tween;
}
