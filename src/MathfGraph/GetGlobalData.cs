/*
 * Exposes one game-wide value, picked in the editor through dataType, as a graph output, and
 * supplies a matching localized label for property displays. OnGetValue switches on dataType and
 * reads straight from the singleton modules (examination, school, time, map, character, event
 * circle, influence, disaster, weather) or the speech panel, so each read reflects current state
 * and nothing is cached. GetText maps the same enum to an I18nMgr lookup, and both I_PropertyNode
 * members return that label. eventCircleType matters only when dataType is EventCircleTypeCount.
 */
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs.DisasterNs;

namespace MathfGraph
{
    [Node.NodeWidth(300)]
    class GetGlobalData : ValueGetNodeBase, I_PropertyNode
    {
        /// <summary>
        /// Unity serializes enum fields by their integer value, so inserting a member anywhere but
        /// the end shifts every later value and changes what existing dataType settings resolve to.
        /// </summary>
        public enum DataType
        {
            None = 0,
            /// <summary>
            /// 考试准备
            /// </summary>
            ExamPreparation,

            /// <summary>
            /// 语文气氛
            /// </summary>
            SpeechAtmosphere,

            /// <summary>
            /// 语文状态
            /// </summary>
            SpeechState,

            /// <summary>
            /// 学校等级
            /// </summary>
            SchoolLevel,

            /// <summary>
            /// 星期几
            /// </summary>
            WeekDay,

            /// <summary>
            /// 上一次考试通过率
            /// </summary>
            LastExamPassRate,

            /// <summary>
            /// 总天数
            /// </summary>
            TotalDay,

            /// <summary>
            /// 季节
            /// </summary>
            Season,

            /// <summary>
            /// 学生满意度
            /// </summary>
            StudentSatisfaction,

            /// <summary>
            /// 教师满意度
            /// </summary>
            TeacherSatisfaction,

            /// <summary>
            /// 特定活动剩余事件数量
            /// </summary>
            EventCircleTypeCount,

            /// <summary>
            /// 优秀毕业生
            /// </summary>
            GoodGraduateCount,

            /// <summary>
            /// 普通毕业生
            /// </summary>
            NormalGraduateCount,

            /// <summary>
            /// 结业生
            /// </summary>
            BadGraduateCount,

            /// <summary>
            /// 学校影响力排名
            /// </summary>
            schoolInfluenceRank,

            /// <summary>
            /// 学校资金
            /// </summary>
            schoolmoney,

            /// <summary>
            /// 地震等级
            /// </summary>
            EarthquakeMagnitude,

            /// <summary>
            /// 是否下雨
            /// </summary>
            IsRain,

            /// <summary>
            /// 学生人数
            /// </summary>
            studentCount,
        }
        /// <summary>
        /// Private but serialized, so it is set in the editor; it selects both the value OnGetValue
        /// returns and the label GetText gives.
        /// </summary>
        [SerializeField]
        DataType dataType;

        /// <summary>
        /// Key into EventCircleTypeDic, read only by the EventCircleTypeCount case.
        /// </summary>
        public EventCircle.EventCircleType eventCircleType;

        public float value;
        /// <summary>
        /// Returns a boxed value whose type depends on the case (pass rate, float level, int day or
        /// season, bool, count); None and any type without a case fall to default and yield null.
        /// </summary>
        protected override object OnGetValue(NodePort port)
        {
            switch (dataType)
            {
                case DataType.ExamPreparation:
                    // Pass rate of the exam result currently being performed, or 0 while none
                    // exists.
                    var currentResult = Module<ExaminationModule>.Instance.PerformanceSchoolExamResult;
                    if (currentResult != null)
                    {
                        return currentResult.PassRate;
                    }
                    return 0;

                case DataType.SpeechAtmosphere:
                    var speechPanel = SingletonMonoBehaviour<SpeechPanel>.Instance;
                    // Unity's overloaded bool check on the MonoBehaviour, so a destroyed panel
                    // also counts as absent and yields null.
                    if (speechPanel)
                    {
                        return speechPanel.atmosphere;
                    }
                    return null;

                case DataType.SpeechState:
                    var panel = SingletonMonoBehaviour<SpeechPanel>.Instance;
                    if (panel)
                    {
                    }
                    return null;

                case DataType.SchoolLevel:
                    // Cast so the level comes out as a float rather than the field's own type.
                    return (float)Module<SchoolModule>.Instance.schoolLv;

                case DataType.WeekDay:
                    return Module<TimeModule>.Instance.TimePoint.Day;

                case DataType.LastExamPassRate:
                    var examResult = Module<ExaminationModule>.Instance.ExamResultRecord;
                    if (examResult != null)
                    {
                        return examResult.PassRate;
                    }
                    return 0;

                case DataType.TotalDay:
                    // Shifted by one, so a TotalDay of 0 is reported as 1 and 6 as 7.
                    return Module<TimeModule>.Instance.TotalDay + 1;

                case DataType.Season:
                    // The season enum is cast to int so graphs can compare it numerically.
                    return (int)Module<MapModule>.Instance.SeasonModule.CurrentSeason;

                case DataType.StudentSatisfaction:
                    // Average satisfaction: the summed job satisfaction is divided by the student
                    // count, e.g. a total of 150 over 3 students gives 50; an empty roster returns
                    // 0 before any division is attempted.
                    var sCount = Module<CharacterModule>.Instance.StudentSubModule.studentList.Count;
                    if (sCount == 0) return 0;
                    return Module<CharacterModule>.Instance.SatisfactionSubModule.GetJobSatisfaction<Student>() / sCount;

                case DataType.TeacherSatisfaction:
                    // Same averaging for teachers, guarded the same way against a zero count.
                    var tCount = Module<CharacterModule>.Instance.TeacherSubModule.teacherList.Count;
                    if (tCount == 0) return 0;
                    return Module<CharacterModule>.Instance.SatisfactionSubModule.GetJobSatisfaction<Teacher>() / tCount;

                case DataType.EventCircleTypeCount:
                    // Number of entries listed for the chosen eventCircleType; a type with no key
                    // in the dictionary counts as 0.
                    if (Module<EventCircleModule>.Instance.EventCircleTypeDic.TryGetValue(eventCircleType, out var list))
                    {
                        return list.Count;
                    }
                    return 0;
                case DataType.GoodGraduateCount:
                    // Null-conditional chain: while there is no exam record the count falls back
                    // to 0.
                    return Module<ExaminationModule>.Instance.ExamResultRecord?.NormalGraduateCount ?? 0;

                case DataType.NormalGraduateCount:
                    return Module<ExaminationModule>.Instance.ExamResultRecord?.NormalGraduateCount ?? 0;

                case DataType.BadGraduateCount:

                    return Module<ExaminationModule>.Instance.ExamResultRecord?.NormalGraduateCount ?? 0;

                case DataType.schoolInfluenceRank:

                    return Module<InfluenceModule>.Instance.InfluenceExpectRatio;
                case DataType.schoolmoney:
                    return Module<SchoolModule>.Instance.money;

                case DataType.EarthquakeMagnitude:

                    return Module<DisasterModule>.Instance.EarthquakeModule.TargetMagnitude;
                    case DataType.IsRain:
                    return Module<ProjectSchoolNs.EnvironmentNs.TennkiModule>.Instance.Weater.isRain;

                case DataType.studentCount:
                    return Module<CharacterModule>.Instance.StudentSubModule.GetStudentCount();


                default:
                    return null;
            }

            
        }

        /// <summary>
        /// Localized display name for the current dataType, looked up in I18nMgr by its source
        /// text; any type with no case here returns null.
        /// </summary>
        public string GetText()
        {
            switch (dataType)
            {
                case DataType.None:
                    return FrameworkNs.Framework.I18nMgr.GetText("无");

                case DataType.ExamPreparation:
                    return FrameworkNs.Framework.I18nMgr.GetText("考试准备进度");

                case DataType.SpeechAtmosphere:
                    return FrameworkNs.Framework.I18nMgr.GetText("演讲气氛");

                case DataType.SpeechState:
                    return FrameworkNs.Framework.I18nMgr.GetText("演讲状态");

                case DataType.SchoolLevel:
                    return FrameworkNs.Framework.I18nMgr.GetText("学校等级");

                case DataType.WeekDay:
                    return FrameworkNs.Framework.I18nMgr.GetText("星期几");

                case DataType.LastExamPassRate:
                    return FrameworkNs.Framework.I18nMgr.GetText("上一次考试通过率");

                case DataType.TotalDay:
                    return FrameworkNs.Framework.I18nMgr.GetText("总天数");

                case DataType.Season:
                    return FrameworkNs.Framework.I18nMgr.GetText("季节");

                case DataType.StudentSatisfaction:
                    return FrameworkNs.Framework.I18nMgr.GetText("学生满意度");

                case DataType.TeacherSatisfaction:
                    return FrameworkNs.Framework.I18nMgr.GetText("教师满意度");

                case DataType.EventCircleTypeCount:
                    return FrameworkNs.Framework.I18nMgr.GetText("事件类型数量");
                case DataType.GoodGraduateCount:
                    return FrameworkNs.Framework.I18nMgr.GetText("优秀毕业生人数");
                case DataType.NormalGraduateCount:
                    return FrameworkNs.Framework.I18nMgr.GetText("普通毕业生人数");
                case DataType.BadGraduateCount:
                    return FrameworkNs.Framework.I18nMgr.GetText("结业生人数");

                case DataType.schoolInfluenceRank:
                    return FrameworkNs.Framework.I18nMgr.GetText("学校影响力");

                case DataType.schoolmoney:
                    return FrameworkNs.Framework.I18nMgr.GetText("学校资金");
                    case DataType.EarthquakeMagnitude:
                    return FrameworkNs.Framework.I18nMgr.GetText("地震等级");

                default:
                    return null;
            }
        }
        /// <summary>
        /// Both interface members return the same GetText label, so the emoji text equals the type
        /// name.
        /// </summary>
        string I_PropertyNode.GetTypeText()
        {
            return GetText();
        }

        string I_PropertyNode.GetTypeEmoji()
        {
            return GetText();
        }
    }
}
