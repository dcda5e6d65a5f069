/*
 * Shows a highlight frame on AliasEntities and keeps the node Running until that frame is cleaned.
 * Then the state goes back to WaitRun and OnClearHeightFrame continues. Unless
 * KeepFrameOnMissionClose is set, the node adds itself to the mission's HightframeList. Clean
 * forces the frame to clear. After a load, a Running node with no frame shows it again.
 */
using FrameworkNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs;
using ProjectSchoolNs.HighlightFrameNs;


namespace Zennerix.MissionSystem
{
	[Node.NodeWidth(500)]
	public class HeightLightFrameNode : MissionActionNode, IHighlightFrameNode
	{
		public string AliasEntities;
		[Multiline(5)]
		public I18nText textI18n;
		public Sprite icon;
		public MissionActionLink OnClearHeightFrame;
		[Tooltip("KeepFrameOnMissionClose")]
		public bool KeepFrameOnMissionClose;

		public HighlightFrame frame;

		protected override void OnAction(string port, ref NodeStateType state)
		{
			switch (state)
			{
				// A trigger while Running is ignored, so only one frame is shown.
				case NodeStateType.Running:
					return;
				default:
					state = NodeStateType.Running;
					ShowHighlightFrame();
					break;
			}
		}

		private void ShowHighlightFrame()
		{
			if (!KeepFrameOnMissionClose)
			{
				CurrentMission.HightframeList.Add(this);
			}
			// If no frame is returned, no OnClean hook is added and the node stays Running.
			frame = Module<HighlightFrameModule>.Instance.AddHightlightFrame(AliasEntities, textI18n, icon);
			if (frame != null)
			{
				frame.OnClean += OnClean;
			}
		}

		public void Clean()
		{
			NodeStateData.State = NodeStateType.WaitRun;
			frame.CleanHighlightFrame();
		}

		public void OnClean()
		{
			NodeStateData.State = NodeStateType.WaitRun;
			// The hook is removed before continuing, so one frame leads to one OnClearHeightFrame.
			if(frame)frame.OnClean -= OnClean;
			TryActionConnectNode("OnClearHeightFrame");
		}
		protected override void OnReadFromStateData()
		{
			base.OnReadFromStateData();
			if (NodeStateData.State != NodeStateType.Running)
			{
				return;
			}
			if (frame != null)
			{
				return;
			}
			ShowHighlightFrame();
		}
	}
}
