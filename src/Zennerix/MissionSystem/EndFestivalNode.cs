/*
 * Ends the current festival and then activates OnPanelClose. With no festival, this happens at
 * once. Otherwise a conclusion message box is shown first. When it closes, unfinished festival
 * missions end things directly, and finished ones open a reward panel whose destruction triggers
 * the end.
 */
using FrameworkNs;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{

	public class EndFestivalNode : MissionActionNode
	{
		public MissionActionLink OnPanelClose;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			var festival = Module<FestivalModule>.Instance.currentFestival;
			if (festival == null)
			{
				End();
				return;
			}
			ProjectSchoolNs.UINs.CommonMessageBox.NewBox(FrameworkNs.Framework.I18nMgr.GetText("节日结束"), festival.conclusionI18n.GetFormartText(),
				festival.finalPost,
				new [] {CommonButton.NewConfirmConfigPositive()},
				false, OnCloseMessageBox, "CommonMessageBox3", true, true, 999f);
		}

		private void OnCloseMessageBox()
		{
			//查询限制剧情的mission是否执行完毕
			if (!Module<FestivalModule>.Instance.IsFestivalMissionFinished())
			{
				End();
				return;
			}
			var reward = ObjectTable.GetUIDataInstanceComponment<CommonRewardPanel>("", ProjectSchoolNs.UINs.UILayer.TopUI);
			// The reward panel reads currentFestival here, before End calls EndFestival.
			reward.SetData(Module<FestivalModule>.Instance.currentFestival);
			reward.onDestroy += End;
		}
		private void End()
		{
			Module<FestivalModule>.Instance.EndFestival();
			base.Activate(nameof(OnPanelClose));
		}
	}
}
