/*
 * Graph node whose runtime behaviour, on start, can show a progress icon on the graph's own
 * character, and it records the start time. Its update and resume steps do nothing, and it does
 * not call End itself. On end it clears the character's special status, but only if the status it
 * set is still the current one.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using UnityEngine;
using XNode;

using Zennerix.CharacterSystem;

namespace CharacterBehaviour
{
	[XNode.Node.NodeWidth(300)]
	public class AgainstNode : AbstractCharacterBehaviourNode
	{
		[Node.Input(backingValue = Node.ShowBackingValue.Never, typeConstraint = Node.TypeConstraint.None)]
		public Empty inNode;

		public float searchTick;

		public EventCircle.EventCircleType[] types;

		public bool findIsFull;

		public float findRange;

		public bool ShowIcon;

		public string IconKey;

		public string ProgressIconKey;

		public Color? Color;

		public SceneIconElementGroup.IconLocation IconLocation;

		[Node.Output(connectionType = Node.ConnectionType.Override, typeConstraint = Node.TypeConstraint.None, backingValue = Node.ShowBackingValue.Never)]
		public Empty outFindEventCircle;

		public string actorName;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new AgainstNodeBehaviour();
		}

		public class AgainstNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<AgainstNode>
		{
			float lastTime;
			private ProgressState progressState;
			public EventCircle.EventCircleInstanceV2 ec;

			protected override void OnStart()
			{
				if (Node.ShowIcon)
				{
					// The ProgressState is built once and reused on later starts. Only
					// ProgressIconKey is refreshed each time, so changes to IconKey, Color or
					// IconLocation after the first start are not picked up.
					if (progressState == null)
					{
						progressState = new ProgressState();
						progressState.IconKey = Node.IconKey;
						if (Node.Color != null)
							progressState.OnGetColorFromProgress += (e) => Node.Color.Value;
						progressState.IconLocation = Node.IconLocation;
					}

					progressState.ProgressIconKey = Node.ProgressIconKey;
					CharacterEntity.SetSpecialStatus(progressState);
				}

				lastTime = CurrentTime;
			}
			protected override void OnUpdate()
			{
			}
			protected override void OnEnd()
			{
				// Compares by reference, so a status that something else set later is left in
				// place.
				if (progressState != null && CharacterEntity.SpecialStatus == progressState)
				{
					CharacterEntity.SetSpecialStatus(null);
				}


			}
			protected override void OnResume()
			{
			}

		}

	}
}
