/*
 * A graph node that, when a character's behaviour reaches it, looks up a nearby event circle
 * either by a template's Id or by a circle type, searching within FindRange of the character's
 * position. On a hit, it reads CharacterEntity values from the numbered getActorTarget input ports
 * into a map from role name to characters and hands that map to the circle with AddActor. It then
 * wakes the circle if it is idle and leaves through outOnEventCircleFind. On a miss it leaves
 * through outOnEventCircleNotFind. In template mode the role names come from the template through
 * GenActor, and in type mode they come from the found circle's own actor slots.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.EventCircleNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    /// <summary>
    /// Node data kept in the graph; OnCreateBehaviour gives each run a
    /// FindEventCircleV2NodeBehaviour that reads these fields through Node.
    /// </summary>
    [NodeWidth(300)]
    public class FindEventCircleV2Node : AbstractCharacterBehaviourNode
    {
        /// <summary>
        /// Runtime side of the node: the found and not-found branches of OnStart each call End
        /// before OnStart returns.
        /// </summary>
        public class FindEventCircleV2NodeBehaviour :
            GenericCharacterBehaviourFlowNodeBehaviour<FindEventCircleV2Node>
        {
            /// <summary>
            /// The circle found by the last OnStart; null when the search came back empty.
            /// </summary>
            private EventCircle.EventCircleInstanceV2 currentInstance;

            protected override void OnStart()
            {
                // Both branches share the same tail: reset priority, AddActor, wake the circle,
                // pick an output port and End. They differ only in the lookup and in how role
                // names are chosen.
                switch (Node.findBy)
                {
                    case FindBy.byTemplete:
                        // Lookup by the template's Id, so Node.createTemplate must be set here
                        // because its Id is read before any null check. FindRange is passed
                        // unchanged, including its default of -1.
                        currentInstance = Module<EventCircleModule>.Instance.FindEventCircle(Node.createTemplate.Id,
                            false, CharacterEntity.Position, Node.FindRange);
                        if (currentInstance != null)
                        {
                            // Maps a role name to the characters to add under it; several ports
                            // naming the same role add to one list.
                            var dict = new Dictionary<string, List<CharacterEntity>>();
                            if (Node.getActorTarget.IsNotNullOrEmpty())
                            {
                                for (var i = 0; i < Node.getActorTarget.Count; i++)
                                {
                                    // Empty names are skipped, so their ports are never read.
                                    if (!string.IsNullOrEmpty(Node.getActorTarget[i]))
                                    {
                                        // Port names are the field name, a space and the index,
                                        // e.g. "getActorTarget 2"; a null value adds nothing.
                                        var entity=GetInputValue<CharacterEntity>($"{nameof(Node.getActorTarget)} {i}",null);
                                        if (entity != null)
                                        {
                                            if (!dict.TryGetValue(Node.getActorTarget[i], out var list))
                                            {
                                                list=new List<CharacterEntity>();
                                                dict[Node.getActorTarget[i]] = list;
                                            }
                                            list.Add(entity);
                                        }
                                    
                                    }
                                }
                            }

                            CharacterBehaviourGraphBehaviour.Priority = 0;
                            currentInstance.AddActor(dict);
                            // Only a circle that is asleep, failed or ended is started again; one
                            // in any other state keeps running with the new actors added. Play
                            // follows Start only when the circle reports PrepareToPlay after
                            // starting.
                            if (currentInstance.state is EventCircle.EventCircleState.sleep 
                                or EventCircle.EventCircleState.fail
                                or EventCircle.EventCircleState.ended)
                            {
                                currentInstance.Start();
                                if (currentInstance.PrepareToPlay)
                                {
                                    currentInstance.Play();
                                }
                            }
                            // The output name picks which port the graph follows after End.
                            OutPutNodeName = nameof(outOnEventCircleFind);
                            End();
                        }
                        else
                        {
                            OutPutNodeName = nameof(outOnEventCircleNotFind);
                            End();
                        }

                        break;
                    case FindBy.byType:
                        // Lookup by Node.type instead; createTemplate is not read in this branch.
                        currentInstance = Module<EventCircleModule>.Instance.FindEventCircleByType(Node.type,false,
                            CharacterEntity.Position, Node.FindRange);
                        if (currentInstance != null)
                        {
                            var dict = new Dictionary<string, List<CharacterEntity>>();
                            // In this mode getActorTarget supplies only the number of ports to
                            // read. Its strings are not used as keys; the keys are actornName
                            // values of the found circle's Actors.
                            if (Node.getActorTarget.IsNotNullOrEmpty())
                            {
                                // Shared across iterations, so a value set for one port carries
                                // into the next when the any search finds no slot.
                                var index = 0;
                                switch (Node.actorWhenByType)
                                {
                                    case ActorWhenByType.any:
                                    {
                                        for (var i = 0; i < Node.getActorTarget.Count; i++)
                                        {
                                            // Takes the first slot whose upper count minMaxCount.y
                                            // still exceeds characterCount. This loop changes no
                                            // counts and dict is handed over only afterwards, so
                                            // each port picks the same first free slot. With no
                                            // free slot, index keeps its earlier value, 0 at the
                                            // start.
                                            for (int j = 0; j < currentInstance.Actors.Count; j++)
                                            {
                                                if (currentInstance.Actors[j].minMaxCount.y -
                                                    currentInstance.Actors[j].characterCount>0)
                                                {
                                                    index = j;
                                                    break;
                                                }
                                            }
                                            var key = currentInstance.Actors[index].actornName;
                                            var entity=GetInputValue<CharacterEntity>($"{nameof(Node.getActorTarget)} {i}",null);
                                            if (entity != null)
                                            {
                                                if (!dict.TryGetValue(key, out var list))
                                                {
                                                    list=new List<CharacterEntity>();
                                                    dict[key] = list;
                                                }
                                                list.Add(entity);
                                            }
                                        }

                                        break;
                                    }
                                    case ActorWhenByType.Index:
                                    {
                                        for (var i = 0; i < Node.getActorTarget.Count; i++)
                                        {
                                            // Port i goes to slot i, clamped to the last slot:
                                            // with 3 ports and 2 slots, ports 0, 1 and 2 go to
                                            // slots 0, 1 and 1.
                                            index = Mathf.Min(i, currentInstance.Actors.Count - 1);
                                            var key = currentInstance.Actors[index].actornName;
                                            var entity=GetInputValue<CharacterEntity>($"{nameof(Node.getActorTarget)} {i}",null);
                                            if (entity != null)
                                            {
                                                if (!dict.TryGetValue(key, out var list))
                                                {
                                                    list=new List<CharacterEntity>();
                                                    dict[key] = list;
                                                }
                                                list.Add(entity);
                                            }
                                        }

                                        break;
                                    }
                                }
                            }
                            CharacterBehaviourGraphBehaviour.Priority = 0;
                            currentInstance.AddActor(dict);
                            if (currentInstance.state is EventCircle.EventCircleState.sleep 
                                or EventCircle.EventCircleState.fail
                                or EventCircle.EventCircleState.ended)
                            {
                                currentInstance.Start();
                                if (currentInstance.PrepareToPlay)
                                {
                                    currentInstance.Play();
                                }
                            }
                            OutPutNodeName = nameof(outOnEventCircleFind);
                            End();
                        }
                        else
                        {
                            OutPutNodeName = nameof(outOnEventCircleNotFind);
                            End();
                        }

                        break;
                }
            }
        }
        /// <summary>
        /// How type mode assigns ports to the found circle's slots: any picks the first slot with
        /// room, and Index matches port number to slot number.
        /// </summary>
        public enum ActorWhenByType
        {
            any,
            Index,
        }

        /// <summary>
        /// Chooses the lookup branch in OnStart.
        /// </summary>
        public enum FindBy
        {
            byTemplete,
            byType,
        }

        public Empty inNode;
        public FindBy findBy;
        /// <summary>
        /// Backing field for createTemplate; writing it directly skips GenActor, so getActorTarget
        /// is not refreshed.
        /// </summary>
        [HideInInspector]
        public EventCircle.EventCircleInstanceV2 _createTemplate;

        /// <summary>
        /// Setting a template rebuilds getActorTarget from its actor names, replacing any earlier
        /// list.
        /// </summary>
        public EventCircle.EventCircleInstanceV2 createTemplate
        {
            get => _createTemplate;
            set
            {
                _createTemplate = value;
                GenActor();
            }
        }

        /// <summary>
        /// Circle type searched for when findBy is byType.
        /// </summary>
        public EventCircle.EventCircleType type;

        public ActorWhenByType actorWhenByType;
        public List<string> getActorTarget;
        /// <summary>
        /// Always starts a new list, so a null template or one without Actors leaves getActorTarget
        /// empty. A template with two actors yields two entries, in the order of its Actors.
        /// </summary>
        private void GenActor()
        {
            
            getActorTarget = new List<string>();
            if (createTemplate!=null && createTemplate.Actors!=null)
            {
                foreach (var actor in createTemplate.Actors)
                {
                    getActorTarget.Add(actor.actornName);
                }
            }
        }

        public List<string> PorpertyTransfer;

        /// <summary>
        /// Taken after a circle was found and actors were handed to it; several nodes may follow
        /// it.
        /// </summary>
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outOnEventCircleFind;
        /// <summary>
        /// Taken when no circle matched within FindRange.
        /// </summary>
        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outOnEventCircleNotFind;

        /// <summary>
        /// Search radius handed to both lookups as-is; what -1 means is decided inside
        /// EventCircleModule.
        /// </summary>
        public float FindRange = -1;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindEventCircleV2NodeBehaviour();
        }
    }
}
