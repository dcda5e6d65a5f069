/*
 * Displays one waiting LiveUser by name and sends it to the live game module when its recruit
 * button is pressed. It also registers a red-point node keyed by the user's Guid.
 */
using UnityEngine;
using ProjectSchoolNs.LiveNs;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs {
    public class LiveUserRecruitCard : DataUIWidgetBase<LiveUser> {
        public TextMeshProUGUI nameText;
        public Button recruitButton;

        void Awake()
        {
            recruitButton.onClick.AddListener(RecruitUser);
        }

        void RecruitUser()
        {
            // GenericData is null while no user is bound, so a click does nothing.
            if (GenericData == null)
                return;
            Module<LiveGamePlayModule>.Instance.AddUserToGame(GenericData.Guid);
        }
        
        protected override void RefreshUI(LiveUser data) {
            nameText.text = data.Name;
        }

        protected override bool TryGetRedPoint(LiveUser data, out string nodeFullName)
        {
            if (data != null)
            {
                
                nodeFullName = $"LiveUserPanel.{data.Guid}";
                return true;
            }

            return base.TryGetRedPoint(data, out nodeFullName);
        }
    }
}
