/*
 * Pauses time through the UI pause, enters the exam minigame with config and waits for OnExamEnd.
 * On that event it unsubscribes, continues OnExamFinish and then unpauses.
 */
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.TimeNs;
using FrameworkNs;
using XNode;

namespace Zennerix.MissionSystem
{
	/// <summary>
	/// 演讲的玩法节点
	/// </summary>
	[Node.NodeWidth(400)]
	public class ExamMiniGameNode : MissionActionNode
	{
		public MissionActionLink OnExamFinish;
		public ExaminationMiniGameConfig config;

		protected override void OnAction(string port, ref NodeStateType state)
		{
			Module<TimeModule>.Instance.SetUIPause(true);
			Module<ExaminationMiniGameModule>.Instance.EnterExaminationGame(config);
			Module<ExaminationMiniGameModule>.Instance.OnExamEnd += OnEndSpeechExam;
		}

		private void OnEndSpeechExam()
		{
			Module<ExaminationMiniGameModule>.Instance.OnExamEnd -= OnEndSpeechExam;
			TryActionConnectNode(nameof(OnExamFinish));
			// Unpausing comes after the link, so nodes run by OnExamFinish still start with time
			// paused.
			Module<TimeModule>.Instance.SetUIPause(false);
		}
	}
}
