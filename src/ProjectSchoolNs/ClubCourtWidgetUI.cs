/*
 * Shows which club is using a training court and lets the player open that club's training panel
 * from the edit button.
 */
using FrameworkNs;
using ProjectSchoolNs.ClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ClubCourtWidgetUI : MonoBehaviour
    {
        public TextMeshProUGUI title;
        public Button edit;
        public Image icon;
        private IClubTrainCourt clubCourt;
        private void Awake()
        {
            edit.onClick.AddListener(OnEdit);
        }

        void OnEdit()
        {
            // Before SetData, clubCourt is null, so a click does nothing.
            var courtClub = clubCourt?.Club;
            if (courtClub != null)
            {
                UI_Main.Instance.OpenClubTrainPanel(courtClub, clubCourt);
            }
        }

        public void SetData(IClubTrainCourt clubCourt)
        {
            this.clubCourt = clubCourt;
            // Hidden when the court has no club or the club's widget no longer lists it; otherwise
            // shows the organization's icon and a localized in-use label with its name.
            if (clubCourt.Club == null || !clubCourt.Club.ClubWidget.Courts.Contains(clubCourt))
            {
                gameObject.SetActive(false);
            }
            else
            {
                gameObject.SetActive(true);
                icon.sprite = this.clubCourt.Club.ClubWidget.organization.GetIcon();
                title.text = Framework.I18nMgr.GetFormartText("{0}使用中", "{0}使用中", this.clubCourt.Club.ClubWidget.organization.GetName());
            }
        }
    }
}
