/*
 * Plays a highlight tween and shows its object. In focus mode it also moves focus to a given
 * component's object two frames later. Close hides the tween object.
 */
using UnityEngine;
using UnityExtensions.Tween;
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.UtilitiesNs;

namespace ProjectSchoolNs.UINs
{
    public class HighlightUIElement : MonoBehaviour
    {
        [SerializeField] private TweenPlayer hightLightTween;

        public void HighLight(Behaviour user = null, bool reset = true)
        {
            TweenUtil.PlayForwardFromStart(hightLightTween);
            if (reset)
            {
                // Sampling at zero puts the tween in its start state before the object is shown.
                hightLightTween.Sample(0);
            }

            hightLightTween.gameObject.SetActive(true);

            if (user && user.isActiveAndEnabled && Singleton<FocusManager>.Instance.IsFocusMode)
            {
                Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
                {
                    // The user may be destroyed or disabled during the delay, so it is checked
                    // again; the pending call is dropped on a scene change.
                    if (!user || !user.isActiveAndEnabled)
                    {
                        return;
                    }
                    FocusUtil.TryFocusTarget(user.gameObject);
                }, TimerScope.ClearWhenSceneChanged);
            }
        }

        public void Close()
        {
            hightLightTween.gameObject.SetActive(false);
        }
    }
}
