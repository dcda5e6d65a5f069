/*
 * Every override here only calls the base class. As it stands, the node behaves like a plain
 * ConditionNode except that its mission text is empty and its progress text is hidden. Each hook
 * is laid out ready to be filled in.
 */
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;

namespace Zennerix.MissionSystem
{
    public class MissionCondition_Template : ConditionNode
    {
        public override bool ShowProgressText => false;
        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnEnd()
        {
            base.OnEnd();
        }

        protected override string OnGetMissionText()
        {
            return "";
        }

        protected override void OnTrace()
        {
            base.OnTrace();
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
        }

        public override float GetProgress()
        {
            return base.GetProgress();
        }
        public override bool CheckIsTrue()
        {
            return base.CheckIsTrue();
        }

        protected override void OnReadFromStateData()
        {
            base.OnReadFromStateData();
        }

        protected override void OnWriteToStateData()
        {
            base.OnWriteToStateData();
        }
    }
}
