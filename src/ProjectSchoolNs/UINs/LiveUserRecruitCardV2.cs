using System;
using ProjectSchoolNs.LiveNs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs {
    /// <summary>
    /// Pooled card for one waiting viewer, showing name and icon.
    /// </summary>
    public class LiveUserRecruitCardV2 : MonoBehaviour {
        public TextMeshProUGUI nameText;
        public Image icon;
        public Button recruitButton;

        private LiveUser user;
        void Awake()
        {
            recruitButton.onClick.AddListener(RecruitUser);
        }

        void RecruitUser()
        {
            if (user == null)
                return;
            FrameworkNs.Module<LiveGamePlayModule>.Instance.AddUserToGame(user.Guid);
        }

        public void SetData(LiveUser user)
        {
            this.user = user;
            nameText.text = user.Name;
            // Cleared first so a reused card does not show the previous viewer's icon while the
            // new one loads.
            icon.sprite = null;
            // The callback may arrive after the card has been rebound to another user, in which
            // case it is ignored.
            user.RequestIcon(sprite => { if (this.user == user) icon.sprite = sprite; });
        }
    }
}
