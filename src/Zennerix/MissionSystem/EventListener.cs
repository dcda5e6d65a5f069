/*
 * Turns one chosen game event into mission flow. The "trigger" port subscribes OnEventInvoke to
 * one of three module events, and the "close" port or a mission close unsubscribes it. Each event
 * continues OutputOnEventInvoke; with Once set, only the first one does.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using XNode;

namespace Zennerix.MissionSystem
{
	/// <summary>
	/// 事件触发器
	/// </summary>
	[Node.NodeWidth(600)]
	public class EventListener : MissionActionNode
	{
		public enum EventType
		{
			onFurnitureBuild,
			onFurnitureRemoved,
			onJobChanged,
		}
		public MissionActionLink close;
		public EventType eventListenType;
		public bool isEnable;
		public bool Once;
		public bool isInvoke = false;

		public MissionActionLink OutputOnEventInvoke;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			// The isEnable checks keep a repeated trigger from adding the handler twice and keep a
			// close on a closed node from removing what was never added.
			if (portName == "trigger" && !isEnable)
			{
				OpenNode();
			}
			if (portName == "close" && isEnable)
			{
				CloseNode();
			}
		}

		private void OnEventInvoke()
		{
			// isInvoke is not reset when the node closes, so after a Once node has fired,
			// reopening it does not fire again.
			if (!Once || !isInvoke)
			{
				TryActionConnectNode(nameof(OutputOnEventInvoke));
				if (Once)
				{
					isInvoke = true;
				}
			}
		}

		private void OpenNode()
		{
			isEnable = true;
			// Closing with the mission keeps these handlers from outliving it.
			CurrentMission.OnMissionClose += CloseNode;
			switch (eventListenType)
			{
				case EventType.onFurnitureBuild:
					Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureChanged += OnEventInvoke;
					break;

				case EventType.onFurnitureRemoved:
					Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemove += OnEventInvoke;
					break;

				case EventType.onJobChanged:
					Module<OrganizationModule>.Instance.OnJobChanged += OnEventInvoke;
					break;
			}
		}
		private void CloseNode()
		{
			isEnable = false;
			// CloseNode removes itself, so it does not run again on a later mission close.
			CurrentMission.OnMissionClose -= CloseNode;
			switch (eventListenType)
			{
				case EventType.onFurnitureBuild:
					Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureChanged -= OnEventInvoke;
					break;

				case EventType.onFurnitureRemoved:
					Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemove -= OnEventInvoke;
					break;

				case EventType.onJobChanged:
					Module<OrganizationModule>.Instance.OnJobChanged -= OnEventInvoke;
					break;
			}
		}
	}
}
