/*
 * Moves the character in a straight line to a destination read from memory, then turns it to a yaw
 * read from memory, and leaves through outArrive. OnStart reads both values, faces the walking
 * direction and plays the animation. OnUpdate drives a move progress and then a rotate progress
 * from 0 to 1.
 */
using Cinemachine.Utility;
using UnityEngine;
using ProjectSchoolNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
using ProjectSchoolNs.AudioNs;

namespace CharacterBehaviour
{
	[Node.NodeWidth(300)]
	public class LerpPositionNode : AbstractCharacterBehaviourNode
	{
		public enum LerpMode
		{
			useSpeed = 0,
			useStaticTime = 1
		}
		public Empty inNode;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty outArrive;
		public string DestnationKey;
		public string DirectionKey;
		public PlayCharacterAnimation animation;
		public LerpMode mode;
		public float speed;
		public float staticTime;
		public float rotateSpeed;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
			ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new LerpPositionNodeBehaviour();
		}

		public class LerpPositionNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<LerpPositionNode>
		{
			bool isArrive;
			float progress;
			float rotateProgress;
			float duration;
			Vector3 target;
			Vector3 current;
			float targetDir;
			public enum LerpState
			{
				move = 0,
				rotate = 1,
			}
			LerpState lerpState;
			protected override void OnStart()
			{
				{
					isArrive = false;
					progress = 0;
					rotateProgress = 0;
					lerpState = LerpState.move;
					target = GetMemoryValue<Vector3>(Node.DestnationKey);
					targetDir = GetMemoryValue<float>(Node.DirectionKey);
					current = CharacterEntity.Position;
					// Holds the straight-line distance, not a time; useSpeed divides by it below.
					duration = Vector3.Distance(current, target);
					// LookRotation needs a non-zero direction, so facing is skipped when already
					// at the target.
					if(target!=current)
					{
						float dir = Quaternion.LookRotation(target - current, Vector3.up).eulerAngles.y;
						CharacterEntity.SetRotation(dir);
					}
					var anim = GetInputValue<PlayCharacterAnimation>("animation", Node.animation);
					anim.Play(CharacterEntity);
				}
			}
			protected override void OnUpdate()
			{
				switch (lerpState)
				{
					case LerpState.move:
						switch(Node.mode)
						{
							case LerpMode.useSpeed:
								// Example: a distance of 4 and a speed of 2 add DeltaTime × 0.5
								// per frame, so the walk takes 2 s.
								progress += DeltaTime / duration * Node.speed;
								break;
							case LerpMode.useStaticTime:
								// The walk takes staticTime seconds whatever the distance.
								progress += DeltaTime / Node.staticTime;
								break;
						}
						// Vector3.Lerp clamps progress to 1, so an overshooting frame lands
						// exactly on the target.
						CharacterEntity.SetPosition(Vector3.Lerp(current, target, progress));
						if (progress >= 1)
						{
							lerpState = LerpState.rotate;
						}
						break;
					case LerpState.rotate:
						rotateProgress += DeltaTime * Node.rotateSpeed;
						// Lerping from the current yaw each frame eases in, and it ends at targetDir
						// once rotateProgress reaches 1. Angles are wrapped, so 350 to 10 turns the
						// short way.
						CharacterEntity.SetRotation(Mathf.LerpAngle(CharacterEntity.RotationY, targetDir, rotateProgress));
						if (rotateProgress >= 1)
						{
							isArrive = true;
							End();
						}
						break;
					default: End(); break;
				}
			}
			protected override void OnEnd()
			{
				// An end that is not an arrival sets no port name here.
				if (isArrive)
					OutPutNodeName = "outArrive";
			}
			protected override void OnResume()
			{
				// Resuming restarts from scratch: progress resets and the walk begins from
				// wherever the character now stands.
				OnStart();
			}
		}

	}
}
