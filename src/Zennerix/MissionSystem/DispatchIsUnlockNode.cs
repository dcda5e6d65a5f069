/*
 * Branches on whether dispatch site DispatchId is an uncovered DispatchMapZone, continuing True or
 * False. The same bool is served as the node's output value.
 */
using FrameworkNs;
using Zennerix.DispatchSystem;
using XNode;
using ProjectSchoolNs.DispatchNs;

namespace Zennerix.MissionSystem
{
	public class DispatchIsUnlockNode : MissionActionNode
	{
		public long DispatchId;

		[Node.OnlyLable]
		public MissionActionLink True;
		[Node.OnlyLable]
		public MissionActionLink False;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			if (IsUnlock())
			{
				TryActionConnectNode(nameof(True));
			}
			else
			{
				TryActionConnectNode(nameof(False));
			}
		}

		protected override object OnGetValue(NodePort port)
		{
			return IsUnlock();
		}

		public bool IsUnlock()
		{
			// An unknown id gives false, and so does a site that is not a DispatchMapZone.
			if (!Module<DispatchModule>.Instance.siteDict.TryGetValue(DispatchId, out BigMapSite o))
			{
				return false;
			}
			var targetZone = o as DispatchMapZone;
			return targetZone != null && targetZone.uncovered;
		}
	}
}
