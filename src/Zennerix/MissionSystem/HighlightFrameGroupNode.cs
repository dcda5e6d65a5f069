/*
 * Shows a group of highlight frames built from steps, with the group version of the single-frame
 * flow. The "trigger" port shows the group and "CloseHighLightFrame" cleans it; both are ignored
 * once the mission is closed. When the group reports it is cleaned, the node returns to WaitRun,
 * drops the group and continues OnClearHeightFrame. After a load, a Running node with no group
 * shows it again.
 */
using System;
using FrameworkNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs;
using ProjectSchoolNs.HighlightFrameNs;


namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(500)]
	public class HighlightFrameGroupNode : MissionActionNode, IHighlightFrameNode
	{
		[I18nText(true)]
		[UnityEngine.SerializeField]
		private HightlightFrameStep[] steps;
		public MissionActionLink OnClearHeightFrame;
		public MissionActionLink CloseHighLightFrame;
		[Tooltip("KeepFrameOnMissionClose")]
		public bool KeepFrameOnMissionClose;

		[NonSerialized]
		public HighlightFrameGroup group;

		protected override void OnAction(string port, ref NodeStateType state)
		{

			if (CurrentMission.IsClose)
			{
				return;
			}
			if (port == "trigger")
			{
				// A group that already exists, or a Running state, stops a second group from being
				// shown.
				if (group != null)
				{
					return;
				}
				if (state == NodeStateType.Running)
				{
					return;
				}
				state = NodeStateType.Running;
				ShowHighlightFrame();
				return;
			}
			if (port == "CloseHighLightFrame")
			{
				Clean();
			}

		}


		private void ShowHighlightFrame()
		{
			if (!KeepFrameOnMissionClose)
			{
				CurrentMission.HightframeList.Add(this);
			}
			// If CreateGroup returns null, no OnClean hook is added and the node stays Running.
			group = Module<HighlightFrameModule>.Instance.CreateGroup(steps);
			if (group != null)
			{
				group.OnClean += OnClean;
			}
		}

		public void Clean()
		{
			NodeStateData.State = NodeStateType.WaitRun;
			(group?.currentFrame).CleanHighlightFrame();
			// Release and clearing the field let a later trigger build a fresh group.
			group?.Release(false);
			group = null;
		}

		public void OnClean()
		{
			NodeStateData.State = NodeStateType.WaitRun;
			if (group != null)
			{
				group.OnClean -= OnClean;
			}
			// Clearing group here lets the next trigger show the steps again.
			group = null;
			TryActionConnectNode("OnClearHeightFrame");
		}
		protected override void OnReadFromStateData()
		{
			base.OnReadFromStateData();
			if (NodeStateData.State != NodeStateType.Running)
			{
				return;
			}
			if (group != null)
			{
				return;
			}
			ShowHighlightFrame();
		}
	}
}
