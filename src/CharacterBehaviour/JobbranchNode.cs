/*
 * Branches the flow on the character's job: the node ends as soon as it starts, and OnEnd picks
 * the output port whose name matches CharacterEntity.Job.JobType.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using Zennerix.CharacterSystem;
using XNode;
namespace CharacterBehaviour
{
	[Node.NodeWidth(300)]
	public class JobbranchNode : AbstractCharacterBehaviourNode
	{
		public Empty inNode;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty student;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty teacher;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty security;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty parent;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty president;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty npc;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty cat;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
			ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new JobbranchNodeBehaviour();
		}

		public class JobbranchNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<JobbranchNode>
		{
			protected override string OnGetState()
			{
				 return "在做选择";
			}
			protected override void OnStart()
			{
				// No work is done on start; all the routing happens in OnEnd.
				End();
			}

			protected override void OnEnd()
			{
				// Each listed job type maps to the port of the same name, except otherStaff, which
				// maps to "security". Any other job type sets no port name here, so no output is
				// chosen by this switch.
				switch (CharacterEntity.Job.JobType)
				{
					case CharacterJobType.student: OutPutNodeName = "student"; break;
					case CharacterJobType.teacher: OutPutNodeName = "teacher"; break;
					case CharacterJobType.otherStaff: OutPutNodeName = "security"; break;
					case CharacterJobType.parent: OutPutNodeName = "parent"; break;
					case CharacterJobType.president: OutPutNodeName = "president"; break;
					case CharacterJobType.npc: OutPutNodeName = "npc"; break;
					case CharacterJobType.cat: OutPutNodeName = "cat"; break;
				}
			}

		}
	}
}
