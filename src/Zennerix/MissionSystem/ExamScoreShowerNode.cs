/*
 * Shows two panels in turn. First the exam results panel; when it is destroyed, it is recycled and
 * the student source summary panel opens. When that panel closes, the listener is removed and
 * OnPanelClose continues. The fields carry each panel from the call that opens it to the callback
 * that handles it.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.LogNs;
using ProjectSchoolNs.UINs;
using XNode;

namespace Zennerix.MissionSystem
{
	/// <summary>
	/// 展示考试结果
	/// </summary>
	[Node.NodeWidth(400)]
	public class ExamScoreShowerNode : MissionActionNode
	{
		public MissionActionLink OnPanelClose;
		
		private ProjectSchoolNs.UINs.UIPanelBase scorePanel;
		private StudentSourceSummaryPanel studentSourcePanel;

		protected override void OnAction(string port, ref NodeStateType state)
		{
			scorePanel = Module<ExaminationModule>.Instance.ShowExamResualt(true);
			scorePanel.onDestroy += OpenStudentSourceSummaryPanel;
		}

		private void OpenStudentSourceSummaryPanel()
		{
			Module<ExaminationModule>.Instance.RecycleExamResualt(scorePanel);
			studentSourcePanel = ObjectTable.GetUIDataInstanceComponment<StudentSourceSummaryPanel>("", UILayer.TopUI);
			studentSourcePanel.OpenPanel();
			// Only this listener is removed in OnClosePanel, so opening a new panel each time does
			// not pile up handlers on it.
			studentSourcePanel.OnClose.AddListener(OnClosePanel);
		}

		private void OnClosePanel()
		{
			studentSourcePanel.OnClose.RemoveListener(OnClosePanel);
			TryActionConnectNode(nameof(OnPanelClose));
		}
	}
}
