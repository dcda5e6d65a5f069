/*
 * Switches the live panel between a waiting view and a playing view based on
 * LiveGamePlayModule.AllowJoin. The panel listens for the module's change event only while
 * enabled, and on enable it applies the current state straight away.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.LiveNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class LivePanel : UIPanelBase
    {
        [SerializeField]
        private GameObject waitingGo;
        [SerializeField]
        private GameObject playingGo;

        protected override void OnEnable()
        {
            base.OnEnable();
            Module<LiveGamePlayModule>.Instance.OnAllowJoinStateChanged += OnAllowJoinStateChanged;
            OnAllowJoinStateChanged();
        }

        private void OnAllowJoinStateChanged()
        {
            if (Module<LiveGamePlayModule>.Instance.AllowJoin)
            {
                waitingGo.SetActive(false);
                playingGo.SetActive(true);
            }
            else
            {
                waitingGo.SetActive(true);
                playingGo.SetActive(false);
            }
        }

        protected override void OnDisable()
        {
            // This matches the OnEnable subscription: a hidden panel gets no updates, and enabling
            // it again does not stack handlers.
            Module<LiveGamePlayModule>.Instance.OnAllowJoinStateChanged -= OnAllowJoinStateChanged;
            base.OnDisable();
        }
    }
}
