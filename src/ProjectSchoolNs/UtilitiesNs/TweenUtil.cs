/*
 * Extensions that restart a TweenPlayer from one end in a given direction, with optional skips
 * when that playback has already finished or is running.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using UnityEngine;
    using UnityExtensions.Tween;

    public static class TweenUtil
    {
        public static void PlayForwardFromStart(this TweenPlayer tween)
        {
            // The time is reset before enabling, so playback always starts at the beginning.
            tween.normalizedTime = 0;
            tween.SetForwardDirectionAndEnabled();
        }

        public static void PlayBackwardFromEnd(this TweenPlayer tween)
        {
            tween.normalizedTime = 1;
            tween.SetBackDirectionAndEnabled();
        }

        public static void PlayForwardFromStart(this TweenPlayer tween, bool noRepeat)
        {
            if (noRepeat)
            {
                // With noRepeat, it skips when the tween is already at the end, or when it is
                // active and moving forward; && binds before ||.
                if (System.Math.Abs(tween.normalizedTime - 1) < Mathf.Epsilon || tween.isActiveAndEnabled && tween.direction == PlayDirection.Forward)
                {
                    return;
                }
            }

            tween.normalizedTime = 0;
            tween.SetForwardDirectionAndEnabled();
        }

        public static void PlayBackwardFromEnd(this TweenPlayer tween, bool noRepeat)
        {
            if (noRepeat)
            {
                // The mirror check: it skips when the time is exactly 0, or when the tween is
                // active and playing backward.
                if (tween.normalizedTime == 0 || tween.isActiveAndEnabled && tween.direction == PlayDirection.Back)
                {
                    return;
                }
            }

            // Starts from the end so the backward run covers the whole tween.
            tween.normalizedTime = 1;
            tween.SetBackDirectionAndEnabled();
        }
    }
}
