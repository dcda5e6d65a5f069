/*
 * Shows one member job as a labelled badge. When bound to a court it also shows a live
 * "current/capacity" count of members in the court's first team that hold that job. Hovering
 * builds a ClubPositionTips for the job.
 */
using FrameworkNs.UINs;
using Zennerix;
using ProjectSchoolNs.ClubNs;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class ClubMemberJobUIElement : MonoBehaviour, I_Tipsable
    {
        [SerializeField] MemberJobDefinitionWidget memberJobDefinitionWidget;
        public TextMeshProUGUI memberCountText;

        ClubTeam team;
        int jobCapacity;
        ClubBase club;
        MemberJobDefinition job;

        /// <summary>
        /// Reads the club and job stored by ShowArrow or ShowMemberCount, so one of them must have
        /// run first.
        /// </summary>
        public GameObject GetTipsData()
        {
            var tips = ObjectTable.GetUIDataInstanceComponment<ClubPositionTips>();
            tips.SetData(club.ClubWidget.ClubConfig, job);
            return tips.gameObject;
        }

        public void ShowArrow(ClubBase club, MemberJobDefinition job)
        {
            this.club = club;
            this.job = job;
            memberJobDefinitionWidget.SetData(job);
        }

        public void ShowMemberCount(IClubCourt court, MemberJobDefinition job, int jobCapacity)
        {
            this.club = court.Club;
            this.job = job;
            memberJobDefinitionWidget.SetData(job);

            // Unsubscribes from the previously bound team, then removes before adding on the new
            // team, so RefreshCount stays attached only once.
            if (this.team != null)
            {
                this.team.onMemberChange -= RefreshCount;
            }

            this.team = court.Teams[0];
            this.jobCapacity = jobCapacity;
            team.onMemberChange -= RefreshCount;
            team.onMemberChange += RefreshCount;

            RefreshCount();
        }

        void OnDisable()
        {
            if (team != null)
            {
                team.onMemberChange -= RefreshCount;
            }
        }

        void RefreshCount()
        {
            // Counts the slots whose member has the displayed job; empty slots yield null and
            // never match. Example: 2 matches with a capacity of 3 shows "2/3" in the bad key
            // color, while 3 or more uses the notgood key color.
            int currentCount = team.students.Count(s => s?.clubMember.job == memberJobDefinitionWidget.Data);
            memberCountText.text = string.Format("{0}/{1}", currentCount, jobCapacity);
            if (currentCount < jobCapacity)
            {
                memberCountText.color = ColorPlatteUtil.GlobalTable.KeyColor_bad;
            }
            else
            {
                memberCountText.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
            }
        }
    }
}
