/*
 * Panel that lists the exam outcome for every student source the player holds a stake in. When it
 * wakes it reads the school exam result, counts passes and failures per source and adds one
 * summary row for each source with at least one examinee.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using System.Linq;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class StudentSourceSummaryPanel : UIPanelBase
    {
        public RectTransform container;
        public Button confirmButton;

        void Awake()
        {
            confirmButton.onClick.AddListener(ClosePanel);
            // Rows left in the container are removed before the list is built.
            Helpers.DestroyAllChild(container);

            var examResult = Module<ExaminationModule>.Instance.SchoolExamResult;
            // With no exam result the panel stays empty, but the confirm button still closes it.
            if(examResult == null) return;

            foreach (var ss in Module<StudentSourcesModule>.Instance.studentSourceInstanceDict.Values)
            {
                if (!ss.playerHasStake)
                {
                    continue;
                }
                // A result counts for this source only if its character's job is a Student from
                // this source; other jobs give null and never match.
                var countPass = examResult.PassedResults.Count(
                    (ser) => (ser.character.Job as Student)?.studentSource == ss);
                var countFail = examResult.FailResults.Count(
                   (ser) => (ser.character.Job as Student)?.studentSource == ss);
                // Sources with no examinees get no row, which also keeps SetData from receiving a
                // total of zero.
                if (countPass + countFail > 0)
                {
                    var block = Zennerix.ObjectTable.GetUIDataInstanceComponment<StudentSourceSummaryBlock>(
                        "", UILayer.MiddleUI, container);
                    block.SetData(ss, countPass, countPass + countFail);
                }
            }
        }
    }
}
