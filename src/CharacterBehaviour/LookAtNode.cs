/*
 * Turns the character to face a target over Duration seconds and then leaves through OnArrive. The
 * target yaw comes from one of five sources, chosen by lookAtType: a character in memory, a
 * character on the input port, a furniture in memory, a point in memory, or a raw yaw in memory.
 * OnUpdate lerps toward that yaw.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.CharacterSystem;
using UnityEngine;
using ProjectSchoolNs.WorldNs;
using XNode;
namespace CharacterBehaviour
{
	[Node.NodeWidth(300)]
	public class LookAtNode : AbstractCharacterBehaviourNode
	{
		public enum LookAtType
		{
			CharacterKey,
			InputCharacter,
			Furniture,
			point,
			dir
		}
		public Empty inNode;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty OnArrive;
		public bool inCharacter;
		public string TargetKey;
		public float Duration = 0.5f;
		public LookAtType lookAtType;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
			ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new LookAtNodeBehaviour();
		}

		public class LookAtNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<LookAtNode>
		{
			private float TargetRoation;
			private float progress;
			protected override string OnGetState()
			{
				return $"正在注视{Node.TargetKey}";
			}
			protected override void OnStart()
			{
				progress = 0f;
				{
					switch (Node.lookAtType)
					{
						case LookAtNode.LookAtType.CharacterKey:
							{
								// A missing memory character makes the direction point toward the
								// world origin instead.
								Vector3 dir = (GetMemoryValue<CharacterEntity>(Node.TargetKey)?.Position ?? Vector3.zero) - CharacterEntity.Position;
								TargetRoation = Quaternion.LookRotation(dir, Vector3.up).eulerAngles.y;
								break;
							}
						case LookAtNode.LookAtType.InputCharacter:
							{
								var targetcharacter = GetInputValue<CharacterEntity>("inCharacter", null);
								// With no input character, or no furniture below, the node ends at
								// once without setting a new target yaw.
								if (targetcharacter == null)
								{
									End();
									break;
								}
								Vector3 dir = targetcharacter.Position - CharacterEntity.Position;
								TargetRoation = Quaternion.LookRotation(dir, Vector3.up).eulerAngles.y;
								break;
							}
						case LookAtNode.LookAtType.Furniture:
							{
								var entity = GetMemoryValue<FurnitureInstance>(Node.TargetKey);
								if (entity != null && entity.Furnitureinstance != null)
								{
									Vector3 dir = entity.Furnitureinstance.transform.position - CharacterEntity.Position;
									TargetRoation = Quaternion.LookRotation(dir, Vector3.up).eulerAngles.y;
									break;
								}
								End();
								break;
							}
						case LookAtNode.LookAtType.point:
							{
								var point = GetMemoryValue<Vector3>(Node.TargetKey);
								Vector3 dir = point - CharacterEntity.Position;
								TargetRoation = Quaternion.LookRotation(dir, Vector3.up).eulerAngles.y;
								break;
							}
						case LookAtNode.LookAtType.dir:
							{
								TargetRoation = GetMemoryValue<float>(Node.TargetKey);
								break;
							}
					}
				}
			}
			protected override void OnUpdate()
			{
				// Example: with the default Duration of 0.5, progress reaches 1 after 0.5 s.
				// Lerping from the current yaw each frame eases in, and the shorter way round is
				// taken.
				progress += DeltaTime / Node.Duration;
				CharacterEntity.SetRotation(Mathf.LerpAngle(CharacterEntity.RotationY, TargetRoation, progress));
				if (progress >= 1)
				{
					End();
				}
			}
			protected override void OnEnd()
			{
				// Every end leaves through OnArrive, including one caused by a missing target.
				OutPutNodeName = "OnArrive";
			}

		}

	}
}
