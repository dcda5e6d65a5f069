/*
 * Once run, the node listens to the time module's five-minute event. At the first tick where the
 * day's hour is at or past hour, it unsubscribes and continues OnInvoke. isTrigger guards against
 * subscribing twice and is saved, so a load restores the subscription.
 */
using FrameworkNs;
using XNode;
using ProjectSchoolNs.TimeNs;

namespace Zennerix.MissionSystem
{
	/// <summary>
	/// 当天到达指定小时后执行
	/// </summary>
	public class DayInvoke : MissionActionNode
	{
		public float hour;
		public MissionActionLink OnInvoke;
		
		private bool isTrigger = false;

		protected override void OnAction(string port, ref NodeStateType state)
		{
			Register();
		}
		
		private void Register()
		{
			if (isTrigger)
			{
				return;
			}
			
			isTrigger = true;
			Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(DelayInvoke);
		}
		private void Unregister()
		{
			if (!isTrigger)
			{
				return;
			}
			
			isTrigger = false;
			Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(DelayInvoke);
		}
		private void DelayInvoke()
		{
			// The check uses >=, so if the node runs after the hour has passed, it fires at the
			// next five-minute tick.
			if (Module<TimeModule>.Instance.DayHours >= hour)
			{
				Unregister();
				TryActionConnectNode("OnInvoke");
			}
		}
		
		protected override void OnReadFromStateData()
		{
			base.OnReadFromStateData();
			// 防止旧引用影响
			Unregister();
			if (NodeStateData.GetValue<bool>("isTrigger", false))
			{
				// This is reset first, or Register would return at once and not subscribe.
				isTrigger = false;
				Register();
			}
		}
		
		protected override void OnWriteToStateData()
		{
			base.OnWriteToStateData();
			NodeStateData.SetValue("isTrigger", isTrigger);
		}
	}
}
