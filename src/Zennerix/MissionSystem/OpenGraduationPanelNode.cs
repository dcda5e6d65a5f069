/*
 * Opens the graduation panel and continues the mission through onPanelClose once it closes. With
 * no graduating students in the school exam result, the port fires at once and no panel opens.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs.CharacterNs;
using UnityEngine;
using static ProjectSchoolNs.ExamNs.ExaminationModule;

namespace Zennerix.MissionSystem
{
    /// <summary>
    /// 打开毕业板块, 如果没有毕业生直接就通过
    /// </summary>
    [XNode.Node.NodeWidth(400)]
    public class OpenGraduationPanelNode : MissionActionNode
    {
        public MissionActionLink onPanelClose;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var examModule = Module<ProjectSchoolNs.ExamNs.ExaminationModule>.Instance;
            var schoolResult = examModule.SchoolExamResult;
            // Zero graduates skips the panel and continues at once, so the mission never waits on
            // an empty panel.
            if (schoolResult.GraduateStudents.Count <= 0)
            {
                TryActionConnectNode("onPanelClose");
                return;
            }

            var widget = ObjectTable.GetUIDataInstanceComponment<GraduationPanel>("", ProjectSchoolNs.UINs.UILayer.TopUI, null);
            widget.OpenPanel();
            // The listener is added after OpenPanel and fires onPanelClose each time the panel's
            // OnClose event is raised.
            widget.OnClose.AddListener(OnPanelClose);
        }

        private void OnPanelClose()
        {
            TryActionConnectNode("onPanelClose");
        }
    }


}
