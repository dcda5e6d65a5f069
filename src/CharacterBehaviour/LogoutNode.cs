/*
 * Logs the character out of attendance through the character module on start, then ends at once
 * and always leaves through outOnEndRegister.
 */
using Zennerix.CharacterSystem;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;
namespace CharacterBehaviour
{
	[Node.NodeWidth(300)]
	public class LogoutNode : AbstractCharacterBehaviourNode
	{
		public Empty inNode;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty outOnEndRegister;
		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
			ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new LogoutNodeBehaviour();
		}

		public class LogoutNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<LogoutNode>
		{
			protected override void OnStart()
			{
				Module<CharacterModule>.Instance.AttendanceLogout(CharacterEntity);
				End();
			}
			protected override void OnEnd()
			{
				OutPutNodeName = "outOnEndRegister";
			}
		}

	}
}
