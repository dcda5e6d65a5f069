/*
 * Tweens a RectTransform's anchoredPosition as a Vector2 by reading and writing that property
 * through the tween's target.
 */
using System;
using TMPro;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    [Serializable]
    public class TweenVector2 : TweenVector2<RectTransform>
    {
        private RectTransform rectTransform => target;

        public override Vector2 current
        {
            get => rectTransform.anchoredPosition;
            set => rectTransform.anchoredPosition = value;
        }
    }
}
