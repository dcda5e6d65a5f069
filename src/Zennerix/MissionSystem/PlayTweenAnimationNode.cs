/*
 * Mission node that spawns a copy of a tween player under the top UI layer. When that copy reaches
 * its forward end, the node activates OnPlayFinish and destroys the copy.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;
using XNode;

namespace Zennerix.MissionSystem
{
    class PlayTweenAnimationNode : MissionActionNode
    {
        [SerializeField]
        private TweenPlayer player;

        public MissionActionLink OnPlayFinish;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var tweenPlayer = GameObject.Instantiate(player, UIManager.Instance.GetLayerTransform(UILayer.TopUI));
            // The handler captures this copy, so overlapping activations each destroy their own.
            tweenPlayer.onForwardArrived += new UnityEngine.Events.UnityAction(() =>
            {
                Activate(nameof(OnPlayFinish));
                Helpers.DestroySelf(tweenPlayer.gameObject);
            });
        }
    }
}
