/*
 * Plays a named TweenPlayer on the target object for each selectable state reported by the sibling
 * TabTitleTransition's state callbacks. Awake indexes the target's TweenPlayer components by name.
 * Each state callback that turns on starts the matching player and stops the one started before,
 * so this component keeps at most one of them running.
 */
using System.Collections.Generic;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 补间动画的分页选项卡
    /// </summary>
    [RequireComponent(typeof(TabTitleTransition))]
    [System.Serializable]
    public class TweenTabTitleTransition : MonoBehaviour
    {
        [SerializeField] GameObject go;
        Dictionary<string, TweenPlayer> tweenPlayers;
        TweenPlayer lastTweenPlayer;

        [System.Serializable]
        struct TweenNameBlock
        {
            /// <summary>
            /// Default state-to-tween names, used as the field's initial value for new components;
            /// inspector values replace them.
            /// </summary>
            public static readonly TweenNameBlock Default = new TweenNameBlock
            {
                normal = "normal",
                highlighted = "highlighted",
                pressed = "pressed",
                selected = "selected",
                disabled = "disabled",
            };
            
            [SerializeField] string normal;
            [SerializeField] string highlighted;
            [SerializeField] string pressed;
            [SerializeField] string selected;
            [SerializeField] string disabled;

            public string Normal => normal;
            public string Highlighted => highlighted;
            public string Pressed => pressed;
            public string Selected => selected;
            public string Disabled => disabled;
        }
        [SerializeField] TweenNameBlock tweenNameBlock = TweenNameBlock.Default;

        private void Awake()
        {
            tweenPlayers = new Dictionary<string, TweenPlayer>();
            if(go != null)
            {
                foreach (var tw in go.GetComponents<TweenPlayer>())
                {
                    // Unnamed players cannot be selected; with duplicate names, the last component
                    // found wins.
                    if (string.IsNullOrEmpty(tw._tweenPlayerName))
                        continue;
                    tweenPlayers[tw._tweenPlayerName] = tw;
                }
            }
        }

        public void OnNormalStateChanged(bool isTrue)
        {
            InvokeTween(isTrue, tweenNameBlock.Normal, true);
        }

        public void OnHighlightedStateChanged(bool isTrue)
        {
            InvokeTween(isTrue, tweenNameBlock.Highlighted);
        }

        public void OnPressedStateChanged(bool isTrue)
        {
            InvokeTween(isTrue, tweenNameBlock.Pressed);
        }

        public void OnSelectedStateChanged(bool isTrue)
        {
            InvokeTween(isTrue, tweenNameBlock.Selected);
        }

        public void OnDisabledStateChanged(bool isTrue)
        {
            InvokeTween(isTrue, tweenNameBlock.Disabled);
        }

        private void InvokeTween(bool isTrue, string playerName, bool ignoreEmpty = false)
        {
            // Only the state being entered matters; the false callback for a state being left is
            // ignored.
            if (!isTrue)
                return;
            // Unknown names are ignored except for Normal, which passes ignoreEmpty so that, if
            // the lookup yields no player, the current tween is still stopped and nothing replaces
            // it.
            if (!tweenPlayers.TryGetValueSafe(playerName, out TweenPlayer tweenPlayer) && !ignoreEmpty)
                return;


            // Re-entering the state whose tween is already running does not restart it.
            if (lastTweenPlayer == tweenPlayer)
            {
                return;
            }

            if (lastTweenPlayer)
            {
                lastTweenPlayer.normalizedTime = 0;
                // 禁用，必须改normalizedTime为0后禁用，反过来会造成衔接失效
                // 原因是normalizedTime不会被重置，已经被charactor扩展了
                // 这样charactor会在禁用的情况下依旧把normalizedTime修改为0
                lastTweenPlayer.enabled = false;
            }
            if (tweenPlayer)
            {
                tweenPlayer.SetForwardDirectionAndEnabled();
            }
            // Remembered so that the next state change can reset and disable it.
            lastTweenPlayer = tweenPlayer;
        }
    }
}
