/*
 * Shows a counter of recruitable students from the recruit submodule and rechecks whenever its
 * student list changes. A rise in the count over the last value seen replays the attention tween
 * and, outside archive processing, plays the configured sound; a drop only lowers the remembered
 * value. When no students are recruitable, the remembered count resets to 0 and the reminder
 * hides, and a click opens the recruit panel.
 */
using FMODUnity;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class NewStudentReminder : ReminderUIBase
    {
        public TMPro.TextMeshProUGUI Counter;

        public UnityExtensions.Tween.TweenPlayer tween;

        [EventRef] public string audio;

        /// <summary>
        /// Count seen at the last CheckData; 0 whenever the list was empty.
        /// </summary>
        private int lastCount;

        public void Start()
        {
            Module<CharacterModule>.Instance.StudentRecruitSubModule.OnStudentListChanged += Check;
            ShowReminder = false;
            Check();
        }

        private void OnDestroy()
        {
            Module<CharacterModule>.Instance.StudentRecruitSubModule.OnStudentListChanged -= Check;
        }

        public override void Check()
        {
            CheckData();
        }

        private void CheckData()
        {
            // Stops when Unity has already destroyed this component.
            if (!this) return;
            if (Module<CharacterModule>.Instance.StudentRecruitSubModule == null) return;

            if (Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count > 0)
            {
                ShowReminder = true;
                // Show is called even when ShowReminder was already true, because the setter calls
                // Show only on a change.
                Show();

                // Lowering lastCount first means a later rise is measured from the new low: counts
                // of 5, then 3, then 4 replay the tween on the step to 4.
                if (lastCount > Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count)
                {
                    lastCount = Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count;
                }

                if (Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count > lastCount)
                {
                    tween.normalizedTime = 0;
                    tween.SetForwardDirectionAndEnabled();
                    if (!Singleton<GameLoadingManager>.Instance.IsProcessArchive)
                    {
                        Singleton<AudioManager>.Instance.PlayOneShot(audio);
                    }
                }

                Counter.text = Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count
                    .ToString();

                lastCount = Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count;
            }
            else
            {
                // With lastCount at 0, any later non-empty list counts as a rise and triggers the
                // tween.
                lastCount = 0;
                ShowReminder = false;
                Hide();
            }
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public override GameObject GetTipsData()
        {
            return TipsUtility.GetTextTips(I18nMgr.GetFormartText("X个入学生申请", "{0}个入学生申请",
                Module<CharacterModule>.Instance.StudentRecruitSubModule.RecruitableStudentList.Count));
        }

        public override void OnClick()
        {
            UI_Main.OpenStudentRecruitPanel();
            ShowReminder = false;
        }
    }
}
