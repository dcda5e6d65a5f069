/*
 * Starts or stops a position tween whenever the size of a layout rect changes relative to its
 * mask. The tween's end point on the chosen axis is set to the amount by which the layout exceeds
 * the mask, so overflowing content can be shown by scrolling. Once the content fits again, the
 * tween is stopped and the layout is put back at the origin at full opacity.
 */
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs
{
    public class MaskLayoutTween : MonoBehaviour
    {
        [SerializeField] private RectTransform maskTrans;
        [SerializeField] private RectTransform layoutTrans;

        [SerializeField] private bool vertical;
        [SerializeField] private bool horizontal;

        [SerializeField] private TweenPlayer tween;

        private TweenRectTransformAnchoredPosition tweenPos;

        /// <summary>
        /// Starts at zero, so the first frame with a non-zero layout size always runs the check.
        /// </summary>
        private Vector2 archiveSize;

        private void Awake()
        {
            tweenPos = tween.GetAnimation<TweenRectTransformAnchoredPosition>();
        }

        private void Update()
        {
            if (archiveSize != layoutTrans.rect.size)
            {
                archiveSize = layoutTrans.rect.size;
                float deltaW = archiveSize.x - maskTrans.rect.size.x;
                float deltaH = archiveSize.y - maskTrans.rect.size.y;
                // Negative or zero overflow means the content fits, so no tween is needed on that
                // axis.
                bool needTween = (vertical && deltaH > 0) || (horizontal && deltaW > 0);
                // Only one axis end is written: vertical wins, and the horizontal flag affects
                // only needTween. Example: a layout 300 high in a mask 200 high gives to.y = 100.
                if (vertical)
                {
                    tweenPos.to.y = deltaH;
                }
                else
                {
                    tweenPos.to.x = deltaW;
                }

                // A tween that is already running is not restarted, even though its end point has
                // just changed.
                if (needTween && !tween.enabled)
                {
                    tween.PlayForwardFromStart();
                }
                else if (!needTween && tween.enabled)
                {
                    // Resets the layout and alpha to the values the tween may have left, so
                    // content that now fits is not left offset or faded.
                    tween.enabled = false;
                    layoutTrans.anchoredPosition = Vector2.zero;
                    if (layoutTrans.TryGetComponent(out CanvasGroup canvasGroup))
                    {
                        canvasGroup.alpha = 1f;
                    }
                }
            }
        }
    }
}
