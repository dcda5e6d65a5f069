/*
 * Lists the users waiting to join in a grid view and redraws the list each time the live module
 * reports a change to the waiting list. The recruit-all button adds every waiting user to the game
 * and is only enabled while someone is waiting.
 */
using System.Linq;
using UnityEngine;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.LiveNs;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs {
    public class LiveUserRecruitPanel : MonoBehaviour {
        public ProjectSchoolNs.UINs.ListViewNs.GridViewNs.GridView gridView;
        public Button recruitAllBtn;

        void OnEnable()
        {
            FrameworkNs.Module<LiveGamePlayModule>.Instance.OnWaitUserListChanged += Refresh;
            recruitAllBtn.onClick.AddListener(() =>
            {
                // The keys are copied to an array first, so AddUserToGame can change
                // WaitLiveUserDict during the loop without breaking the enumeration.
                foreach (string value in FrameworkNs.Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Keys.ToArray())
                {
                    FrameworkNs.Module<LiveGamePlayModule>.Instance.AddUserToGame(value);
                }
            });
            Refresh();
        }

        void OnDisable()
        {
            FrameworkNs.Module<LiveGamePlayModule>.Instance.OnWaitUserListChanged -= Refresh;
        }

        void Refresh()
        {
            gridView.UpdateContents(FrameworkNs.Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Values.ToArray());
            recruitAllBtn.interactable = FrameworkNs.Module<LiveGamePlayModule>.Instance.WaitLiveUserDict.Count > 0;
        }
    }
}
