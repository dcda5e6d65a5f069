/*
 * On Awake, the graduation screen wires the close button and lists the exam module's graduating
 * students in a table box. Every graduate who is a club member with a recommended school adds that
 * school's reward to one currency packet and is reported to the school module. The packet is
 * credited to the school as an event and shown in the currency group.
 */
using FrameworkNs;
using ProjectSchoolNs.ExamNs;
using Zennerix;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.CharacterNs
{
    /// <summary>
    /// 毕业界面
    /// </summary>
    public class
        GraduationPanel : UIPanelBase
    {
        public Button closeButton;
        [SerializeField] private CharacterTableBox studentScorePanel;
        public SchoolCurrencyGroupUI currencyGroup;

        protected override void Awake()
        {
            base.Awake();
            closeButton.onClick.AddListener(ClosePanel);

            var examResult = Module<ExaminationModule>.Instance.SchoolExamResult;
            // The guard stops Init, which subscribes handlers, from running again on an already
            // initialised table box.
            if (!studentScorePanel.IsInited)
            {
                studentScorePanel.Init(new string[] { "CharacterFilter_Graduation" });
            }

            studentScorePanel.UpdateData(examResult.GraduateStudents);

            var packet = new CurrencyPacket();
            foreach (var character in examResult.GraduateStudents)
            {
                if (character.Job is not Student student) continue;
                if (student.clubMember == null) continue;
                if (!student.clubMember.TryGetRecommendSchool(out var recommendSchool, out var progress)) continue;
                packet += recommendSchool.reward;
                Module<SchoolModule>.Instance.NotifyRecommendStudentGraduate(character);
            }

            Module<SchoolModule>.Instance.ModifyCurrency(packet, MoneyUseType.Event);
            currencyGroup.SetData(packet);
        }
    }
}
