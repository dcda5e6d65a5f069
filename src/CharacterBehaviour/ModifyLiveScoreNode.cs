/*
 * Adds the node's score to the live user score kept for this character's id and shows a floating
 * "liveScore" icon with that count over the character. It then ends in the same frame and leaves
 * through outNode.
 */
using XNode;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.LiveNs;
using ProjectSchoolNs.AudioNs;
namespace CharacterBehaviour
{
	public class ModifyLiveScoreNode : AbstractCharacterBehaviourNode
	{

		public Empty inNode;
		[Node.Output(Node.ShowBackingValue.Never, Node.ConnectionType.Override)]
		public Empty outNode;
		public int score;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new ModifyLiveScoreNodeBehaviour();
		}
		class ModifyLiveScoreNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<ModifyLiveScoreNode>
		{
			protected override string OnGetState()
			{
				return "正在调试";
			}
			protected override void OnStart()
			{
				Module<LiveGamePlayModule>.Instance.AddLiveUserScoreByCharacterId(CharacterBehaviourGraphBehaviour.CharacterEntity.Id, Node.score);
				// The icon uses the audio config's KnowledgeGetAudioEffect and colours it with
				// ColorPlatteUtil.GetColorByAbilityCount.
				SceneIconElementGroup.CreateIconCount("liveScore", Node.score, CharacterBehaviourGraphBehaviour.CharacterEntity, 
					Singleton<AudioManager>.Instance.AudioConfig.KnowledgeGetAudioEffect,ColorPlatteUtil.GetColorByAbilityCount);
				End();
			}
			protected override void OnEnd()
			{
				OutPutNodeName = "outNode";
			}
		}

	}
}
