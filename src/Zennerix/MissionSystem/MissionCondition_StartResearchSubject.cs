/*
 * Completes a mission step once the player starts researching either any technology or one chosen
 * technology. While the node runs, it listens for research-state changes and rechecks only when a
 * technology enters the Researching state. It also checks once at start, so research already under
 * way counts. Progress is a single 0-to-1 value, and the progress text is hidden.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.TechnologyNs;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)]
    public class MissionCondition_StartResearchSubject : ConditionNode, FrameworkNs.EventNs.IEventListener
    {
        public bool anySubject;
        [ProjectSchoolNs.TechnologyNs.TechnologySelecter]
        public long specifiedTechId;
        public override bool ShowProgressText => false;
        protected override string OnGetMissionText()
        {
            if(anySubject)
                return FrameworkNs.Framework.I18nMgr.GetText("开始研究任意项目");
            // When the chosen technology id is not found, the text falls back to the node's own
            // name.
            if(FrameworkNs.Module<ProjectSchoolNs.TechnologyModule>.Instance.TryGetTechnologyItemInfo(specifiedTechId, out var tech))
                return FrameworkNs.Framework.I18nMgr.GetText("开始研究") + tech.Data.GetName();
            return FrameworkNs.Framework.I18nMgr.GetText("开始研究") + name;
        }

        protected override void OnTrace()
        {
            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(UI_Main.Instance.technologyPanel);
            CommonUIToolKit.AddPromptBox("研究按钮");
        }

        protected override void OnStart()
        {
            base.OnStart();
            FrameworkNs.EventNs.EventHelper.Register<ProjectSchoolNs.EventNs.TechnologyLogicEvent, ProjectSchoolNs.EventNs.ResearchStateChangedEA>(this, ProjectSchoolNs.EventNs.TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
            CheckCondition();
        }

        protected override void OnEnd()
        {
            // The listener is removed both on end and on release, so it is dropped whichever path
            // shuts the node down.
            FrameworkNs.EventNs.EventHelper.Unregister<ProjectSchoolNs.EventNs.TechnologyLogicEvent, ProjectSchoolNs.EventNs.ResearchStateChangedEA>(this, ProjectSchoolNs.EventNs.TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
            base.OnEnd();
        }

        protected override void OnReleaseNode()
        {
            FrameworkNs.EventNs.EventHelper.Unregister<ProjectSchoolNs.EventNs.TechnologyLogicEvent, ProjectSchoolNs.EventNs.ResearchStateChangedEA>(this, ProjectSchoolNs.EventNs.TechnologyLogicEvent.OnResearchStateChanged, OnResearchStateChanged);
            base.OnReleaseNode();
        }

        void OnResearchStateChanged(ProjectSchoolNs.EventNs.ResearchStateChangedEA args)
        {
            if(args.State == TechnologyItemResearchState.Researching)
            {
                CheckCondition();
            }
        }

        protected override void OnCheckCondition()
        {
            base.OnCheckCondition();
            if(anySubject)
            {
                if(FrameworkNs.Module<ProjectSchoolNs.TechnologyModule>.Instance.HasResearchTarget)
                {
                    // CurrentValue is only ever raised to 1 here and is never reset, so the
                    // condition stays met once reached.
                    CurrentValue = 1;
                }
            }
            else
            {
                // A technology that is already fully researched satisfies the condition too, not
                // just one that is under research.
                if(FrameworkNs.Module<ProjectSchoolNs.TechnologyModule>.Instance.CheckIsResearched(specifiedTechId) || FrameworkNs.Module<ProjectSchoolNs.TechnologyModule>.Instance.CheckIsResearching(specifiedTechId))
                    CurrentValue = 1;
            }
        }
    }
}
