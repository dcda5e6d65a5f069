/*
 * Mirrors a Toggle's on state onto a tween and up to three GameObjects. It subscribes in Awake and
 * reapplies the current value on enable, so the visuals match isOn after being inactive.
 */
using ProjectSchoolNs.HighlightFrameNs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Toggle状态切换时候,触发的动效
    /// </summary>
    public class ToggleEvent : PanelEvent
    {
        [SerializeField]
        Toggle toggle;
        /// <summary>
        /// 是打开状态还是关闭状态,反着来
        /// </summary>
        public bool ReverseTween;
        public TweenPlayer IsOnTween;
        public GameObject SyncGo;
        public GameObject IsOnGo;
        public GameObject IsOffGo;
        void Awake()
        {
            if (!toggle) { toggle = GetComponent<Toggle>(); }
            // The event is created if missing so the listener can always be added.
            if (toggle) { toggle.onValueChanged ??= new Toggle.ToggleEvent(); toggle.onValueChanged.AddListener(OnValueChanged); }
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            // Applies the current value directly, since no change event fires when the panel is
            // enabled.
            if (toggle) { OnValueChanged(toggle.isOn); }
        }
        public void OnValueChanged(bool isTrue)
        {
            if (isTrue)
            {
                if (IsOnTween)
                {
                    // ReverseTween swaps the directions: on plays the tween backward and off plays
                    // it forward.
                    if (ReverseTween)
                    {
                        IsOnTween.SetBackDirectionAndEnabled();
                    }
                    else
                    {
                        IsOnTween.SetForwardDirectionAndEnabled();
                    }
                }
                if (IsOffGo)
                {
                    IsOffGo.SetActive(false);
                }
                if (IsOnGo)
                {
                    IsOnGo.SetActive(true);
                }
            }
            else
            {
                if (IsOnTween)
                {
                    if (ReverseTween)
                    {
                        IsOnTween.SetForwardDirectionAndEnabled();
                    }
                    else
                    {
                        IsOnTween.SetBackDirectionAndEnabled();
                    }
                }
                if (IsOnGo)
                {
                    IsOnGo.SetActive(false);
                }
                if (IsOffGo)
                {
                    IsOffGo.SetActive(true);
                }
            }


            // SyncGo follows the raw toggle value regardless of ReverseTween, and the highlight
            // frame is cleared after every change.
            if (SyncGo) { SyncGo.SetActive(isTrue); }
            HighlightUtility.CleanHeightLightFrame(this);
        }
        /// <summary>
        /// Left empty, so hovering runs none of the base pointer-enter handling.
        /// </summary>
        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            
        }
    }
}
