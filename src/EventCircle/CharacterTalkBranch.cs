/*
 * Branches a mission graph by conversation type for an event circle. OnAction takes the first
 * recruited character, either from the actor named by SpecifiedActor or from the first actor that
 * has one, and switches on that character's job. Students go through a weighted choice between
 * friendly, squabble and topic talk, while every other listed job goes straight to topicTalk. The
 * student weights come from the discipline, tags and satisfaction of every recruited character
 * across all actors.
 */
using ActorFinder;
using EventCircle;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.LogNs;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace EventCircle
{
    [NodeWidth(350)]
    public class CharacterTalkBranch : EventCircleMissionActionNode
    {
        public string SpecifiedActor;
        public MissionActionLink fridenlyTalk;
        public MissionActionLink squabbleTalk;
        public MissionActionLink topicTalk;
        /// <summary>
        /// Reused by StudentTalk to list the characters it checked; it is cleared at the start of
        /// each call.
        /// </summary>
        List<CharacterEntity> characters = new List<CharacterEntity>();
        public ProjectSchoolNs.DialogueNs.DialogueBlock test()
        {
            return null;
        }
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var character = GetCharacter();
            if (character == null)
                return;
            // Teachers and other staff use TeacherTalk and the remaining listed jobs use
            // OtherTalk, and both follow topicTalk. A job not listed here follows no link.
            switch (character.Job.JobType)
            {
                case CharacterJobType.student:
                    StudentTalk(character);
                    break;
                case CharacterJobType.teacher:
                    TeacherTalk();
                    break;
                case CharacterJobType.otherStaff:
                    TeacherTalk();
                    break;
                case CharacterJobType.parent:
                    OtherTalk();
                    break;
                case CharacterJobType.president:
                    OtherTalk();
                    break;
                case CharacterJobType.npc:
                    OtherTalk();
                    break;
                case CharacterJobType.cat:
                    OtherTalk();
                    break;
                case CharacterJobType.masses:
                    OtherTalk();
                    break;
                default:
                    break;
            }


        }
        void OtherTalk()
        {
            TryActionConnectNode(nameof(topicTalk));
        }
        void TeacherTalk()
        {
            TryActionConnectNode(nameof(topicTalk));
        }
        /// <summary>
        /// Index 0 weights friendly talk, 1 squabble and 2 topic. Topic stays at 1, while the other
        /// two gain 0.5 for each trait above 0.75 or below 0.25 and are then averaged over all
        /// recruits. Two recruits, one with discipline 0.8 and satisfaction 60 and the other with
        /// discipline 0.5 and satisfaction -60, give friendly 1.0 / 2 = 0.5, squabble 0.5 / 2 =
        /// 0.25 and topic 1.
        /// </summary>
        void StudentTalk(CharacterEntity character)
        {
            characters.Clear();
            int count = 0;
            List<float> talkProbability = new List<float>() { 0, 0, 0 };
            talkProbability[0] = 0;
            talkProbability[1] = 0;
            talkProbability[2] = 1;
            foreach (Actor actor in EventCircle.Actors)
            {
                foreach (var item in actor.agentCharacterList)
                {
                    Log.MLogger.Log("检查" + item.Key.ToString());
                    characters.Add(item.Key);
                    object value = null;
                    item.Key.TryGetCharacterCustomPropertyValue(CharacterCustomPropertyType.DisciplineProperty, out value);
                    // Discipline only counts when the property lookup yields a value, which is
                    // then cast straight to float.
                    if (value != null)
                    {
                        var dis = (float)value;
                        if (dis > 0.75f)
                        {
                            talkProbability[0] += 0.5f;
                        }
                        if (dis < 0.25f)
                        {
                            talkProbability[1] += 0.5f ;
                        }
                    }
                    Log.MLogger.Log($"{item.Key.ToString()}纪律={talkProbability[0] }");

                    // A character carrying this tag adds a further 0.25 to the squabble weight.
                    if(item.Key.CharacterInfo.Tags.ContainsKey(5654598442706386931L))
                    {
                        talkProbability[1] += 0.25f;
                        Log.MLogger.Log($"{item.Key.ToString()}暴躁纪律减少后{talkProbability[0]}");
                    }
                    // Rescales satisfaction so that -100 maps to 0 and 100 to 1; 60 gives 0.8 and
                    // -60 gives 0.2.
                    var sat = (item.Key.CharacterInfo.Satisfaction +100)/200f;
                    if (sat> 0.75f)
                    {
                        talkProbability[0] += 0.5f ;
                    }
                    if (sat< 0.25f)
                    {
                        talkProbability[1] += 0.5f ;
                    }
                    count++;
                }
            }
            talkProbability[0] /= count;
            talkProbability[1] /= count; 
            Log.MLogger.Log($"友善{talkProbability[0]}冲突{talkProbability[1]}话题{talkProbability[2]}");
            // The weights are passed to ProbabilityTool.GetCurOne. A result of 0 follows
            // fridenlyTalk, 1 follows squabbleTalk, and any other value follows topicTalk.
            int result = ProbabilityTool.GetCurOne(talkProbability);
            if (result == 0)
            {
                TryActionConnectNode(nameof(fridenlyTalk));
                Log.MLogger.Log("友善");
                return;
            }
            if (result == 1)
            {
                TryActionConnectNode(nameof(squabbleTalk));
                Log.MLogger.Log("冲突");
                return;
            }
            TryActionConnectNode(nameof(topicTalk));
            Log.MLogger.Log("话题");
        }
        /// <summary>
        /// Returns the first key enumerated from the named actor's agentCharacterList or, when no
        /// name is given, from the first actor whose list is non-empty. It returns null when
        /// nothing is recruited.
        /// </summary>
        CharacterEntity GetCharacter()
        {
            if (!string.IsNullOrEmpty(SpecifiedActor))
            {
                foreach (var actorCharacterAgent in EventCircle.ActorsDic[SpecifiedActor].agentCharacterList)
                {
                    return actorCharacterAgent.Key;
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
