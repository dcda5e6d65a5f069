using FrameworkNs;
using ProjectSchoolNs.UINs;

namespace Zennerix.MissionSystem
{
	public class EndingGoalSelectPanelNode : MissionActionNode
	{
		public MissionActionLink onClosePanel;
		public string memoryKey;
		protected override void OnAction(string portName, ref NodeStateType state)
		{
			var panel = ObjectTable.GetUIDataInstanceComponment<EndingGoalSelectPanel>("", UILayer.TopUI);
			UI_Main.Instance.PushState(panel);
			// The choice is stored under memoryKey before onClosePanel is activated, so nodes run
			// at once by that link can read it.
			panel.onSelectGoal += (index) =>
			{
				CurrentMission.porperty.SetPorperty(memoryKey, index);
				Activate(nameof(onClosePanel));
			};
		}
	}
}
