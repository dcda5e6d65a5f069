/*
 * Marks a mission step as met once the player holds a stake in one student source, looked up by
 * SourceId in the student sources module. The node subscribes to that source's player-join event
 * and also checks once at start. If the id is not in the dictionary, nothing is subscribed and the
 * value is never set.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.TechnologyNs;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_StudentSourceSubscribe : ConditionNode
    {
        public long SourceId;

        protected override void OnStart()
        {
            base.OnStart();
            if(!Module<ProjectSchoolNs.StudentSourcesModule>.Instance.studentSourceInstanceDict.TryGetValue(SourceId, out var source))
            {
                return;
            }
            source.onPlayerJoin += CheckCondition;
            CheckCondition();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            if(!Module<ProjectSchoolNs.StudentSourcesModule>.Instance.studentSourceInstanceDict.TryGetValue(SourceId, out var source))
            {
                return;
            }
            source.onPlayerJoin -= CheckCondition;
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            if(!Module<ProjectSchoolNs.StudentSourcesModule>.Instance.studentSourceInstanceDict.TryGetValue(SourceId, out var source))
            {
                return;
            }
            // The value is recomputed on every check, so it returns to 0 whenever playerHasStake
            // is false.
            CurrentValue = source.playerHasStake ? 1 : 0;
        }

        protected override string OnGetMissionText()
        {
            if(!Module<ProjectSchoolNs.StudentSourcesModule>.Instance.studentSourceInstanceDict.TryGetValue(SourceId, out var source))
            {
                // A missing source shows the literal text "error" instead of a localized line.
                return "error";
            }
            return FrameworkNs.Framework.I18nMgr.GetFormartText("key在某处招生","在{0}招生", source.config.siteNameI18n.GetText());
        }
    }


}
