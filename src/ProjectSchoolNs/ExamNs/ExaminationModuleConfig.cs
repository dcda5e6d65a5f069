/*
 * Unity asset holding exam settings: a pass line, time points paired with mission ids for exam,
 * publishing and graduation return, notification entries, curves and score factors. It also
 * provides a lookup that returns a dialogue line for a school rating.
 */
using System;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.ExamNs
{
    /// <summary>
    /// 考试模块配置
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/GamePlay/Exam/ExaminationModuleConfig",
        fileName = "ExaminationModuleConfig")]
    public class ExaminationModuleConfig : ScriptableObject, IConfig
    {
        public float PassLine;

        public GameDayTimePoint ExamTimePoint;

        [MissionSelector] public long ExamMissionId;

        public GameDayTimePoint PublishTimePoint;

        [MissionSelector] public long PublishMissionId;

        public GameDayTimePoint GraduationReturnPoint;

        [MissionSelector] public long GraduationReturnMissionId;


        public Sprite ExamNotifyIcon;
        public I18nText ExamNotifyTitle;
        public ExamNotifyConfig[] ExamNotifyConfigs;
        public AnimationCurve BaseBonusByLevel;

        public DialogueConfig schoolExamResultConfig;

        public int PerfectScoreFactor;
        public int PassScoreFactor;
        public int PassDotSixScoreFactor;
        public int badScoreFactor;
        
        /// <summary>
        /// Looks up block lists under the rating's enum name from ToString, e.g. ExamAssess.great
        /// uses the key "great", then lets ProbabilityTool pick one block and returns its dialogue;
        /// renaming an enum member therefore needs the matching key in schoolExamResultConfig.
        /// </summary>
        public string GetSchoolExamResultText(ExamAssess examAssess)
        {
            var block = ProbabilityTool.ProbabilityRandomGetElement(
                schoolExamResultConfig.dataDic[
                    examAssess.ToString()]);
            return block.GetDialogue();
        }

        public AnimationCurve ExamScoreMajorFactorCurve;
    }

    /// <summary>
    /// Serializable so each ExamNotifyConfigs entry, a time point with its message, can be edited
    /// inside the asset.
    /// </summary>
    [Serializable]
    [I18nText]
    public class ExamNotifyConfig
    {
        public GameDayTimePoint ExamTimePoint;
        public I18nText MessageI18n;
    }
}
