/*
 * Shows a reminder with a red point and a sound while the student submodule's drop-out view list
 * is non-empty, and rechecks on every drop-out list change; clicking pushes the drop-out panel
 * onto the UI state stack without clearing it first.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RedPointNs;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class DropOutStudentReminder : ReminderUIBase
    {
        [SerializeField] private RedPointView redPointView;

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Destroy(destoryObject);
        }

        private void Start()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentDropoutListChanged += Check;
            ShowReminder = false;
            Check();
        }

        private void OnDestroy()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentDropoutListChanged -= Check;
        }

        public override GameObject GetTipsData()
        {
            var sum = Module<CharacterModule>.Instance.StudentSubModule.DropOutStudentViewList.Count;
            return TipsUtility.GetTextTips(I18nMgr.GetFormartText("X个学生退学", "{0}个学生退学", sum));
        }

        public override void Check()
        {
            var sum = Module<CharacterModule>.Instance.StudentSubModule.DropOutStudentViewList.Count;

            // The red point is given the count on every check, including 0 when the list empties.
            redPointView.UpdateState(sum);
            ShowReminder = sum > 0;
        }

        public override void Show()
        {
            base.Show();

            // Show runs only when ShowReminder switches from false to true, so the sound plays
            // once each time drop-outs go from none to some, not on every list change.
            Singleton<AudioManager>.Instance.PlayOneShot("event:/UI/Main/Tuixue");
        }

        public override void OnClick()
        {
            var panel = ObjectTable.GetUIDataInstance("DropOutPanel").GetComponent<UIPanelBase>();
            UI_Main.Instance.PushState(panel);
        }
    }
}
