/*
 * Tries to start a social event circle between the character and a friend read from the friend
 * port. Attempt draws a circle template from the pool of the pair's relationship rank, using the
 * normal rank when no relationship exists. It then checks the friend's priority and the circle's
 * condition. For fixed-place circles it joins a nearby recruiting instance; otherwise it fills
 * roles with actors and spawns a new copy of the template at the character's position.
 */
using System.Collections.Generic;
using System.Linq;
using ActorFinder;
using EventCircle;
using FrameworkNs;
using Helpers2;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.EventCircleNs;
using ProjectSchoolNs.RelationshipNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    public class SocialBehaviourNode : AbstractCharacterBehaviourNode
    {
        #region Port

        public Empty inPort;


        public MathfGraph.CharacterLink friend;

        #endregion

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SocialBehaviourNodeBehaviour
            {
            };
        }

        public class SocialBehaviourNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SocialBehaviourNode>
        {
            protected override void OnStart()
            {
                base.OnStart();
                // Attempt's result is ignored; the node ends whether or not a circle started.
                Attempt();
                End();
            }

            private bool Attempt()
            {
                CharacterEntity friendEntity = null;
                EventCircleInstanceV2 circle = null;
                // Caps the passes through the friend loop at three; the same counter is reset and
                // reused later for each extra actor.
                int safetyCounter = 0;
                while (friendEntity == null)
                {
                    if (safetyCounter++ >= 3)
                        return false;
                    else
                    {
                        friendEntity = GetInputValue<CharacterEntity>("friend");
                        if (friendEntity == null)
                            return false;

                        RelationshipRankConfig rankConfig;
                        if (Module<RelationshipModule>.Instance.CharacterLinker.TryGetValue(
                                (CharacterEntity.Id, friendEntity.Id), out var relationship))
                        {
                            if (!Module<RelationshipModule>.Instance.rankDict.TryGetValue(relationship.GetRank(),
                                    out rankConfig))
                            {
                                // A rank with no config goes back to the loop check without
                                // choosing a circle.
                                continue;
                            }
                        }
                        else
                            rankConfig = Module<RelationshipModule>.Instance.rankDict[RelationRank.normal];

                        var id = ProbabilityTool.GetCurOne(rankConfig.socialEventCirclePool, t => t.weight).id;
                        if (Module<EventCircleModule>.Instance.TryGetBehaviourTemplate(id, out circle) &&
                            circle.Actors != null)
                        {
                            // If the friend has no current behaviour, the lifted comparison is
                            // false, so an idle friend leads to break just as a friend with a
                            // lower priority than the circle does.
                            if (!(friendEntity.currentBehaviour?.Priority >= circle.priority))
                                break;
                        }
                    }
                }

                if (friendEntity == null)
                    return false;
                if (!circle)
                    return false;
                if (!circle.MeetCondition())
                    return false;

                EventCircleInstanceV2 circleInstance = null;
                if (circle.fixedPlace)
                {
                    // Qualifying instances are of the same circle, recruiting, with no actor
                    // assigned in any role, with a place, and within 30 units of the character's
                    // grid position; the first one found is used.
                    circleInstance = Module<EventCircleModule>.Instance.EventCircleInstanceDict
                        .Values.FirstOrDefault(e =>
                            (e.Id == circle.Id && e.state == EventCircleState.recruiting) &&
                            e.Actors.All(a => a.characterCount == 0) && e.place != null &&
                            (e.place.bounds.position - CharacterEntity.GridPosition).magnitude < 30);
                    if (!circleInstance)
                        return false;
                }

                int curIndex = 0;
                var data = new Dictionary<string, List<CharacterEntity>>();
                // Roles come from the found instance when there is one, otherwise from the
                // template.
                foreach (var actorData in circleInstance ? circleInstance.Actors : circle.Actors)
                {
                    var characterList = data.GetOrAddNew(actorData.actornName);
                    // The loop tries to fill up to the maximum count, not the minimum, for each
                    // actor role.
                    for (int i = 0; i < actorData.minMaxCount.y; i++)
                    {
                        CharacterEntity character = null;
                        // curIndex runs across all roles: the first slot filled is the character
                        // itself, the second is the friend, and later slots read the friend port
                        // again. With roles A (max 1) and B (max 2), A gets the character, and B
                        // gets the friend plus one more actor from the port.
                        switch (curIndex)
                        {
                            case 0:
                                character = CharacterEntity;
                                break;
                            case 1:
                                character = friendEntity;
                                break;
                            default:
                                safetyCounter = 0;
                                while (character == null)
                                {
                                    if (safetyCounter++ >= 3)
                                        return false;
                                    character = GetInputValue<CharacterEntity>("friend");
                                    if (character == null)
                                    {
                                        // Once a role's minimum is met, a missing extra actor ends
                                        // this role but does not end the whole try.
                                        if (characterList.Count >= actorData.minMaxCount.x)
                                            break;

                                        return false;
                                    }

                                    // A busy candidate is dropped and the port is read again,
                                    // using up one of the three tries.
                                    if (character.currentBehaviour?.Priority >= circle.priority)
                                        character = null;
                                }

                                break;
                        }

                        // Reached when a role past its minimum ran out of actors; filling moves on
                        // to the next role.
                        if (character == null)
                            break;
                        // Only a found instance records actors directly; a new copy receives them
                        // through SetData below.
                        if (circleInstance)
                            actorData.TryAddActor(character);
                        characterList.Add(character);
                        curIndex++;
                    }
                }

                if (!circle.fixedPlace)
                {
                    // For non-fixed circles, a new copy of the template is made, given the actor
                    // lists, placed at the character and activated.
                    var newInstance = Object.Instantiate(circle);
                    newInstance.SetData(null, data, null);
                    newInstance.transform.position = CharacterEntity.Position;
                    newInstance.gameObject.SetActive(true);
                }

                return true;
            }
        }
    }
}
