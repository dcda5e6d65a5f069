/*
 * Sets the love rank between two connected characters and then activates success. When the target
 * rank is Lover, the change is treated as a confession. A confession needs an existing relation
 * record and, unless that relation is marked as hidden love, must pass a random roll against a
 * weighted favor-and-attraction chance. A sound is played for either outcome.
 */
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.RelationshipNs;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using XNode;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs;

namespace Zennerix.MissionSystem
{
	public class ModifyRelationRankNode : MissionActionNode
	{
        bool isConfession => loveRank == LoveRank.Lover;

        public bool curCharacter;

		public bool targetCharacter;

		public LoveRank loveRank;

		public MissionActionLink success;
		public MissionActionLink fail;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var curCharacter = GetInputValue("curCharacter", (CharacterEntity)null);
            var targetCharacter = GetInputValue("targetCharacter", (CharacterEntity)null);
            // If either character is missing, the node returns without activating success or fail.
            if(curCharacter == null || targetCharacter == null)
            {
                return;
            }

			var config = Module<RelationshipModule>.Instance.config;
            if (isConfession)//执行的是告白指令
			{
				// The lookup key puts the target's id first and the confessor's id second. If no
				// record exists, the confession fails outright.
				if (Module<RelationshipModule>.Instance.CharacterLinker.TryGetValue((targetCharacter.Id,curCharacter.Id) , out var relation))
				{
                    var chance = (relation.favor * config.confessSuccessFavorWeight + relation.attractionToCurrent * config.confessSuccessAttractionWeight);
                    // Example: favor 0.6 with weight 1 and attraction 0.4 with weight 0.5 give a
                    // chance of 0.8, so a Random.value above 0.8 fails, about one time in five. A
                    // hidden-love relation never fails at this check.
                    if (!relation.isHiddenLove&&Random.value > chance)
                    {
                        Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/Confession", Vector3.Lerp(curCharacter.Position, targetCharacter.Position, .5f));
                        // The confessor's loseFriendCounter is passed by reference to the
                        // confessFail count event.
                        Module<RelationshipModule>.Instance.TriggerCountEvent(curCharacter, RelationCountEventEnum.confessFail, ref curCharacter.CharacterInfo.loseFriendCounter);
                        Activate(nameof(fail));
                        return;
                    }
                    else
                    {
                        Singleton<AudioManager>.Instance.PlayOneShot("event:/Receiving/Confession+", Vector3.Lerp(curCharacter.Position, targetCharacter.Position, .5f));
                    }
                }
                else
                {
                    Activate(nameof(fail));
                    return;
                }
			}

			Module<RelationshipModule>.Instance.SetLoveRelation(curCharacter.CharacterInfo, targetCharacter.CharacterInfo, loveRank);

            Activate(nameof(success));
        }
	}
}
