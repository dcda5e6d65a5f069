/*
 * The "Close" port destroys the last balloon made. Any other port creates a UI balloon from input
 * ports, falling back to the fields. Clicking the balloon, or OpenFocus at creation, switches to
 * the target's floor, moves the camera there over lerpTime and then follows the target.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;
using XNode;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;

namespace Zennerix.MissionSystem
{
	public class GenBalloon : MissionActionNode
	{
		public Vector3 Pos;
		[Space]
		public bool Follow;
		[Space]
		public string Key;
		[Space]
		public float StayTime = -1;
		public MissionActionLink Close;
		public float lerpTime = 1;
		public bool OpenFocus;

		private I_FollowableTarget target;
		private BalloonBaseComponent balloonBaseComponent;

		protected override void OnAction(string portName, ref NodeStateType state)
		{
			if (portName == "Close")
			{
				if (balloonBaseComponent != null)
				{
					balloonBaseComponent.DestroyBalloon();
				}
				return;
			}
			var balloonData = new BalloonParameter
			{
				Follow = GetInputValue("Follow", Follow),
				Key = GetInputValue("Key", Key),
				StayTime = GetInputValue("StayTime", StayTime),
			};
			balloonData.OnClick += OnClickFocus;
			// The target is a fixed point wrapped as a followable, so the camera follows a
			// position that never moves.
			target = new Vector3Agent(GetInputValue("Pos", Pos));
			balloonData.Target = target;
			balloonBaseComponent = Module<UIBalloonSystem>.Instance.CreateUIBalloon(balloonData);
			if (OpenFocus)
			{
				// This calls the click delegate directly, so the focus runs as if the balloon had
				// been clicked.
				balloonData.OnClick();
			}
		}

		private void OnClickFocus()
		{
			if (target == null)
				return;
			var worldPos  = target.GetPosition();
			// Floors are 2.5 units apart: y = 6 gives 2.4, which rounds to floor 2, and y = 6.5
			// gives 2.6, which rounds to floor 3.
			var index = Mathf.RoundToInt(worldPos.y / 2.5f);
			Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(index, true);
			Module<CameraModule>.Instance.MainControl.MoveTo(worldPos,true,lerpTime);
			Module<CameraModule>.Instance.MainControl.Follow(target);
		}
	}
}
