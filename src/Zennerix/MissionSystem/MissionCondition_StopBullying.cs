/*
 * Counts stopped bullying incidents while the node runs. The configured Time becomes the target
 * count, and each OnStopBully event calls IncrementAndCheck. For example, with Time = 3 the third
 * event is the one that can meet the target.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.TimeNs;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_StopBullying : ConditionNode
    {
        public int Time = 1;

        protected override string OnGetMissionText() => FrameworkNs.Framework.I18nMgr.GetText("派遣教师处理恶性事件");

        protected override void OnStart()
        {
            base.OnStart();
            TargetValue = Time;
            CharacterBehaviour.StopBully.OnStopBully += IncrementAndCheck;
        }

        protected override void OnEnd()
        {
            base.OnEnd();
            CharacterBehaviour.StopBully.OnStopBully -= IncrementAndCheck;
        }
    }
}
