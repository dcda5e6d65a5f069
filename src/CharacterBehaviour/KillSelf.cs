/*
 * Removes the character's own instance through the character module as soon as the node starts and
 * then ends it. The node declares no output port and sets no port name.
 */
using ProjectSchoolNs;
using Zennerix.CharacterSystem;
using XNode;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
namespace CharacterBehaviour
{
	public class KillSelf : AbstractCharacterBehaviourNode
	{
		public Empty inNode;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
			ICharacterBehaviourGraphBehaviour id)
		{
			return new KillSelfBehaviour();
		}

		public class KillSelfBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<KillSelf>
		{
			protected override string OnGetState()
			{
				return "设置角色行为属性";
			}
			protected override void OnStart()
			{
				Module<CharacterModule>.Instance.RemoveCharacterInstance(CharacterEntity);
				//直接销毁自身
				 End();
			}
		}

	}
}
