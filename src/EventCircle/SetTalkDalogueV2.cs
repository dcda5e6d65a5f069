/*
 * Picks a talk script for an event circle's first recruited character. OnAction asks TalkModule
 * for content matching that character's job type and the circle's position, then stores the result
 * on the circle's property bag under the key 剧本.
 */
using ActorFinder;
using EventCircle;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DialogueNs;
using System.Linq;
using UnityEngine;
using XNode;

namespace EventCircle
{
    [NodeWidth(350)]
    public class SetTalkDalogueV2 : EventCircleMissionActionNode
    {
        public string SpecifiedActor;
        public DialogueBlock test()
        {
            return null;
        }
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var character = GetCharacter();
            // Nothing is stored when no character is recruited.
            if (character == null)
                return;
            var eventCirclePosition = EventCircle.GetPosition();
            var script = Module<ProjectSchoolNs.TalkModule>.Instance.GetTalkContent(character.Job.JobType, eventCirclePosition);

            EventCircle.porperty.SetPorperty("剧本", script);
        }
        /// <summary>
        /// Makes the same choice as in CharacterTalkBranch, but returns null for a missing circle,
        /// actor map or named actor, or an empty list. It returns the first recruit of the named
        /// actor, or else of the first actor that has one.
        /// </summary>
        CharacterEntity GetCharacter()
        {
            if (EventCircle == null || EventCircle.ActorsDic == null)
                return null;
            if (!string.IsNullOrEmpty(SpecifiedActor))
            {
                if (EventCircle.ActorsDic.TryGetValue(SpecifiedActor, out var value))
                {
                    var agents = value.agentCharacterList;
                    if (agents != null && agents.Count > 0)
                    {
                        var first = agents.First();
                        return first.Key;
                    }
                }
            }
            else
            {
                foreach (Actor actor in EventCircle.Actors)
                {
                    foreach (var actorCharacterAgent in actor.agentCharacterList)
                    {
                        return actorCharacterAgent.Key;
                    }
                }
            }
            return null;
        }

    }
}
