/*
 * Defines ending goals as a ScriptableObject asset. Each goal has text, approach icons and an
 * ordered list of stages, and each stage holds a polymorphic set of tasks. Task subclasses supply
 * a target amount, whether their progress resets when their stage becomes current, and localized
 * display text built from their fields. EndingModule reads this config on load and builds runtime
 * state for each enabled goal.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Helpers2;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System;
using UnityEngine;

namespace ProjectSchoolNs.EndingNS
{
    [CreateAssetMenu(menuName = "DataTable/GamePlay/EndingConfig")]
    public class EndingConfig : ScriptableObject, IConfig
    {
        [MissionSelector] public long endingMissionID;
        public EndingGoal[] goals;
    }

    [Serializable]
    [I18nText]
    public class EndingGoal
    {
        public long Id;
        
        public I18nText titleI18n;
        [Multiline(3)] public I18nText descriptionI18n;
        public EndingGoalApproach[] approaches;
        public EndingStage[] stages;
        /// <summary>
        /// EndingModule.OnLoad filters out goals with Enable false, so they get no runtime state or
        /// index.
        /// </summary>
        public bool Enable = true;
    }

    [Serializable]
    [I18nText]
    public class EndingGoalApproach
    {
        public Sprite icon;
        public I18nText textI18n;
    }

    [Serializable]
    public class EndingStage
    {
        /// <summary>
        /// SerializeReference lets one array hold different EndingTask subclasses, serialized by
        /// their concrete type.
        /// </summary>
        [SerializeReference]
        public EndingTask[] tasks;
        public string GetTaskText()
        {
            // A single task's text is used as it is; several are joined with a localized
            // separator.
            if(tasks.Length == 1)
            {
                return tasks[0].GetText();
            }
            else
            {
                return string.Join(Framework.I18nMgr.GetText("，"), tasks.Convert(t => t.GetText()));
            }
        }
    }

    [Serializable]
    public abstract class EndingTask
    {
        /// <summary>
        /// Each task type states its own target. Recruit, graduate, student and club tasks use
        /// their count, BeautyTask uses its value, and the rest return a fixed 1 or 5.
        /// </summary>
        public abstract int targetValue { get; }
        public abstract string GetText();
        /// <summary>
        /// When true, EndingGoalRuntime.FinishStage sets this task's runtime progress to 0 as its
        /// stage becomes the current one.
        /// </summary>
        public virtual bool resetOnStart => false;
    }

    [Serializable]
    public class RecruitTask : EndingTask
    {
        public int majorStar;
        public int count;

        public override int targetValue => count;

        public override bool resetOnStart => true;

        public override string GetText()
        {
            // The format arguments are count and then majorStar, filling the first and second
            // placeholders.
            return Framework.I18nMgr.GetFormartText("key招收x名y星志愿学生", "招收{0}名{1}星志愿毕业生", count, majorStar);
        }
    }

    [Serializable]
    public class GraduateTask : EndingTask
    {
        public int majorStar;
        public int count;

        public override int targetValue => count;

        public override bool resetOnStart => true;

        public override string GetText()
        {
            return Framework.I18nMgr.GetFormartText("key培养x名y星志愿学生", "培养{0}名{1}星志愿毕业生", count, majorStar);
        }
    }

    [Serializable]
    public class StudentCountTask : EndingTask
    {
        public int count;

        public override int targetValue => count;

        public override string GetText()
        {
            return Framework.I18nMgr.GetFormartText("key学生人数达到x以上", "学生人数达到{0}以上", count);
        }
    }

    [Serializable]
    public class SatisfactionTask : EndingTask
    {
        [SerializeField]
        private int level;
        /// <summary>
        /// level is read 1-based, so level 1 maps to entry 0 of AllSatisfactionLevel.
        /// </summary>
        public SchoolLoopConfig.SatisfactionConfig satisfactionLevel => SchoolLoopConfig.GlobalConfig.AllSatisfactionLevel.TryGet(level - 1);

        public override int targetValue => 5;

        public override bool resetOnStart => true;

        public override string GetText()
        {
            // The null-conditional keeps a missing level from throwing and passes null into the
            // text instead.
            return Framework.I18nMgr.GetFormartText("key保持x满意度一周", "保持{0}满意度一周", satisfactionLevel?.titleI18n.GetText());
        }
    }

    [Serializable]
    public class BeautyTask : EndingTask
    {
        public int value;
        public override int targetValue => value;

        public override string GetText()
        {
            return Framework.I18nMgr.GetFormartText("key总建设度达到x", "总建设评分达到{0}", value);
        }
    }

    [Serializable]
    public class WonderTask : EndingTask
    {
        public int level;
        public override int targetValue => 1;

        public override string GetText()
        {
            // Levels 0 to 2 choose a structure name; any other level passes null into the text.
            string levelStr = level switch
            {
                0 => Framework.I18nMgr.GetText("雕像"),
                1 => Framework.I18nMgr.GetText("初级奇观"),
                2 => Framework.I18nMgr.GetText("高级奇观"),
                _ => null
            };
            return Framework.I18nMgr.GetFormartText("key建设x", "建设任意{0}", levelStr);
        }
    }

    public class BuildOrganizationTask : EndingTask
    {
        [OrganizationSelector]
        public long orgID;
        public override int targetValue => 1;

        public override string GetText()
        {
            // Returns null when no organization template exists for orgID.
            if(Module<OrganizationModule>.Instance.TryGetOrganizationTemplete(orgID, out var org))
            {
                return Framework.I18nMgr.GetFormartText("建造并使设施处于开启状态", "建造并使{0}处于开启状态", org.GetOrganizationTemplateName());
            }
            return null;
        }
    }

    public class BuildClubTask : EndingTask
    {
        public int count;
        public override int targetValue => count;

        public override string GetText()
        {
            return Framework.I18nMgr.GetFormartText("key创办x个社团", "创办{0}个社团", count);
        }
    }

    public class ClubLevelTask : EndingTask
    {
        public int level;
        public int rank = 1;
        public override int targetValue => 1;

        public override string GetText()
        {
            // level is 1-based here too and indexes matchSpots at level-1. TextTable turns rank
            // into text.
            var name = Module<ClubModule>.Instance.config.matchSpots[level-1].nameI18n.GetText();
            var rankText = TextTable.GetRankText(rank);
            return Framework.I18nMgr.GetFormartText("key社团比赛排名", "任意社团排名达到{0}{1}", name, rankText);
        }
    }
}
