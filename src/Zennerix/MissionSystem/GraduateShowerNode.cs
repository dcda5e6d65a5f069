/*
 * Running the node calls OnCloseGraduatePanel directly, which continues OnPanelClose at once; this
 * code opens no panel.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.LogNs;
using XNode;

namespace Zennerix.MissionSystem
{
	/// <summary>
	/// 展示结业考试结果
	/// </summary>
	[Node.NodeWidth(400)]
	public class GraduateShowerNode : MissionActionNode
	{
		public MissionActionLink OnPanelClose;
		protected override void OnAction(string port, ref NodeStateType state)
		{
			OnCloseGraduatePanel();
		}
		private void OnCloseGraduatePanel()
		{
			TryActionConnectNode(nameof(OnPanelClose));
		}
	}
}
