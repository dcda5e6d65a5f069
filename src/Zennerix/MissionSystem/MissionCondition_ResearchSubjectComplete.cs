/*
 * Mission condition that completes when research finishes: either a specific technology is
 * researched, or, with anySubject, any research reaches the finished state after the condition
 * started. It listens for research state change events between OnStart and OnEnd and records
 * finishes in a flag that OnCheckCondition turns into a progress of 1.
 */
using FrameworkNs;
using FrameworkNs.EventNs;
using ProjectSchoolNs;
using ProjectSchoolNs.EventNs;
using ProjectSchoolNs.TechnologyNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class MissionCondition_ResearchSubjectComplete :
    ConditionNode,
    IEventListener
    {
        public override bool ShowProgressText => false;
        public bool anySubject;
        [TechnologySelecter]
        public long specifiedTechId;
        private bool anyResearchFinished;

        protected override string OnGetMissionText()
        {


            // An active research target takes precedence over both anySubject and the specified
            // technology for the displayed text.
            if (Module<TechnologyModule>.Instance.HasResearchTarget)
            {
                return Framework.I18nMgr.GetText("完成当前研究");
            }
            else if (anySubject)
            {
                return Framework.I18nMgr.GetText("完成任意研究");
            }
            else
            {
                if (Module<TechnologyModule>.Instance.TryGetTechnologyItemInfo(specifiedTechId, out var result))
                {
                    return Framework.I18nMgr.GetText("完成研究") + result.Data.GetName();
                }
                else
                {
                    // Falls back to the raw id when the technology lookup fails.
                    return Framework.I18nMgr.GetText("完成研究") + specifiedTechId.ToString();
                }
            }


        }
        protected override void OnTrace()
        {
            // The prompt is added only when no research target is set.
            if (!Module<TechnologyModule>.Instance.HasResearchTarget)
            {
                CommonUIToolKit.AddPromptBox("研究按钮");
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            EventHelper.Register<TechnologyLogicEvent, ResearchStateChangedEA>(this,
                TechnologyLogicEvent.OnResearchStateChanged
                , OnResearchStateChanged);
            // Initial check; anySubject only completes once a research finishes after start.
            anyResearchFinished = false;
            CheckCondition();
        }

        void OnResearchStateChanged(ResearchStateChangedEA args)
        {
            // Only transitions into Finish count; every other state change is ignored.
            if (args.State != TechnologyItemResearchState.Finish)
            {
                return;
            }
            anyResearchFinished = true;
            CheckCondition();
        }
        protected override void OnEnd()
        {
            EventHelper.Unregister<TechnologyLogicEvent, ResearchStateChangedEA>(this,
                TechnologyLogicEvent.OnResearchStateChanged
                , OnResearchStateChanged);
            base.OnEnd();
        }
        protected override void OnReleaseNode()
        {
            // Unregistering here as well as in OnEnd removes the handler on either path.
            EventHelper.Unregister<TechnologyLogicEvent, ResearchStateChangedEA>(this,
                TechnologyLogicEvent.OnResearchStateChanged
                , OnResearchStateChanged);
            base.OnReleaseNode();
        }
        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            if (anySubject)
            {
                if (anyResearchFinished)
                {
                    CurrentValue = 1;
                }
            }
            else
            {
                // Checks the researched state directly, so a technology already researched before
                // the start completes on the initial check in OnStart.
                if (Module<TechnologyModule>.Instance.CheckIsResearched(specifiedTechId))
                {
                    CurrentValue = 1;
                }
            }
        }
    }
}
