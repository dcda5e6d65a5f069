/*
 * Asks the global state module to interrupt the player's state, showing the reason text, and
 * continues succeed from its callback. With onlyForNonPopable set, a state that can pop a dialogue
 * continues succeed at once without interrupting.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using UnityEngine.Serialization;
using XNode;

namespace Zennerix.MissionSystem
{
	/// <summary>
	/// 打断玩家状态(被沉迷偷走手机, 被drama抓到

	/// 演讲讲到一半没法输入, 适合用来做校长发言相关
	/// </summary>
	public class GlobalStateInterrupter : MissionActionNode
	{
		public MissionActionLink succeed;
		public I18nText reason;
		[Tooltip("演讲可以在弹窗里选择进或不进, 如果不进, 则不会打断当前状态. 第三人称模式无法弹窗, 因此只能直接打断")]
		public bool onlyForNonPopable;
		protected override void OnAction(string portName, ref NodeStateType state)
		{
			if (onlyForNonPopable)
			{
				// No current state counts as able to pop a dialogue, so it also skips the
				// interrupt.
				if (Module<GlobalStateModule>.Instance.currentState?.canPopDialogue ?? true)
				{
					Activate(nameof(succeed));
					return;
				}
			}
			
			Module<GlobalStateModule>.Instance.ApplyFor(() =>
			{
				Activate(nameof(succeed));
			},reason.GetText());
		}
	}
}
