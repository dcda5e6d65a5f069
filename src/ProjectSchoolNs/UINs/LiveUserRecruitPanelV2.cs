/*
 * Shows the waiting live users as pooled LiveUserRecruitCardV2 cards under a container, together
 * with their count. Awake empties the container of any placed children, and the pool is created on
 * the first Refresh. Refresh runs on enable and on every OnWaitUserListChanged. It rebinds one
 * card per waiting user. The recruit-all button adds every waiting user to the game.
 */
using System.Linq;
using FrameworkNs.UINs;
using ProjectSchoolNs.LiveNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs {
    public class LiveUserRecruitPanelV2 : UIPanelBase {

        public TextMeshProUGUI countText;
        public Button recruitAllBtn;
        public RectTransform container;
        public LiveUserRecruitCardV2 prefab;

        /// <summary>
        /// Created lazily in the first Refresh, after Awake has emptied the container.
        /// </summary>
        private SimpleElementContainer<LiveUserRecruitCardV2> pool;
        
        void Awake()
        {
            Helpers.DestroyAllChild(container);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            FrameworkNs.Module<LiveGamePlayModule>.Instance.OnWaitUserListChanged += Refresh;
            recruitAllBtn.onClick.AddListener(() =>
            {
                foreach (string value in FrameworkNs.Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Keys.ToArray())
                {
                    FrameworkNs.Module<LiveGamePlayModule>.Instance.AddUserToGame(value);
                }
            });
            Refresh();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            FrameworkNs.Module<LiveGamePlayModule>.Instance.OnWaitUserListChanged -= Refresh;
        }

        void Refresh()
        {
            countText.text = FrameworkNs.Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Count.ToString();

            if (pool == null)
            {
                pool = new SimpleElementContainer<LiveUserRecruitCardV2>(prefab, container);
            }

            // Inside this scope, TakeOne supplies one card per waiting user, in the dictionary's
            // enumeration order.
            using (var initer = pool.InitVisibleElementByScope())
            {
                foreach (var live in FrameworkNs.Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Values)
                {
                    initer.TakeOne().SetData(live);
                }
                
                recruitAllBtn.interactable = FrameworkNs.Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Count > 0;
            }
        }
    }
}
