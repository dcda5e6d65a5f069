/*
 * Spawns an event circle for a character: the node's template is cloned, set up from the graph's
 * input ports and placed at the character's position. OnStart first rejects a missing template or
 * a circle type still on cooldown. It then gathers actors from numbered ports ("getActorTarget 0",
 * "getActorTarget 1", ...) and property sources from ports "PorpertyTransfer i". It raises the
 * clone's priority above the running graph's and activates it. The step either exits at once
 * through outOnEventCircleCreate, or stays running while OnUpdate polls the clone and leaves
 * through the failed or end port.
 */
using System;
using ProjectSchoolNs;
using UnityEngine;
using XNode;
using Sirenix.OdinInspector;
using EventCircle;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.EventCircleNs;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class CreateEventCircleV2Node : AbstractCharacterBehaviourNode, I_HavePriority
    {
        public Empty inNode;
        /// <summary>
        /// This field is serialized but hidden. Assigning through the createTemplate property
        /// instead also rebuilds getActorTarget from the template's actors.
        /// </summary>
        [HideInInspector] public EventCircleInstanceV2 _createTemplate = null;
        public EventCircleInstanceV2 createTemplate
        {
            get
            {
                return _createTemplate;
            }
            set
            {
                _createTemplate = value;
                this.GenActor();
            }
        }
        [Output(connectionType = ConnectionType.Override)]
        public Empty outOnEventCircleCreate;

        [Output(connectionType = ConnectionType.Override)]
        public Empty outOnEventCircleFailed;

        [Output(connectionType = ConnectionType.Override)]
        public Empty outOnEventCircleEnd;

        #region 参与者
        /// <summary>
        /// Entry i names the actor role filled by the input port "getActorTarget i". GenActor
        /// replaces the whole list each time createTemplate is assigned, so edits made before that
        /// are lost.
        /// </summary>
        public List<string> getActorTarget = null;
        #endregion

        #region 属性传递
        /// <summary>
        /// Entry i is the memory key paired with the value on input port "PorpertyTransfer i". The
        /// pair becomes a MemoryLink handed to the new circle.
        /// </summary>
        public List<string> PorpertyTransfer;
        #endregion

        #region 输入变量
        /// <summary>
        /// Only the field's name matters in OnStart, where it identifies the input port that
        /// supplies the circle's place.
        /// </summary>
        public bool inputPlace = false;
        #endregion

        /// <summary>
        /// 如果没有找齐必要演员, 就不会创建事件圈
        /// </summary>
        [Tooltip("如果没有找齐必要演员, 就不会创建事件圈")]
        public bool requireNecessaryActor = false;
        /// <summary>
        /// 默认值-1表示不override
        /// </summary>
        [Tooltip("默认值-1表示不override")]
        public int OverwridePriority = -1;
        /// <summary>
        /// 默认true 创建后立刻结束节点
        /// </summary>
        public bool EndOnCreate = true;
        /// <summary>
        /// 是否无视冷却时间（对于青春、霸凌、紧急和节日类型的事件圈）
        /// </summary>
        public bool ignoreCD = false;

        /// <summary>
        /// Builds a new list rather than clearing the old one. With no template or no actors, the
        /// result is an empty list. OnStart then builds an empty actor dictionary instead of
        /// passing null.
        /// </summary>
        private void GenActor()
        {
            getActorTarget = new List<string>();
            if (createTemplate != null && createTemplate.Actors != null)
            {
                foreach (var item in createTemplate.Actors)
                {
                    getActorTarget.Add(item.actornName);
                }
            }
        }

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CreateEventCircleV2NodeBehaviour();
        }


        /// <summary>
        /// Setting the priority through I_HavePriority truncates to int, so 2.7 is stored as 2. A
        /// value of -1 means the template's priority is kept.
        /// </summary>
        float I_HavePriority.priority { get => OverwridePriority; set => OverwridePriority = (int)value; }

        public class CreateEventCircleV2NodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CreateEventCircleV2Node>
        {
            /// <summary>
            /// Null until OnStart clones the template. OnUpdate treats null as a failed circle.
            /// </summary>
            EventCircleInstanceV2 currentInstance = null;
            protected override void OnStart()
            {
                currentInstance = null;
                var eventCircleTemplate = this.Node.createTemplate;

                if (eventCircleTemplate == null)
                {
                    OutPutNodeName = nameof(Node.outOnEventCircleFailed);
                    End();
                    return;
                }

                // Only the worried, bully, emergency and festival types have cooldowns; other
                // types leave the switch unchecked. A type with no recorded last trigger time also
                // passes.
                if (!this.Node.ignoreCD)
                {
                    var commonCfg = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();

                    float coolDown;
                    switch (eventCircleTemplate.eventCircleType)
                    {
                        case EventCircleType.worried:
                        case EventCircleType.bully:
                        case EventCircleType.emergency:
                        case EventCircleType.festival:
                            coolDown = eventCircleTemplate.eventCircleType switch
                            {
                                EventCircleType.worried => commonCfg.worriedCoolDown,
                                EventCircleType.bully => commonCfg.bullyCoolDown,
                                EventCircleType.emergency => commonCfg.emergencyCoolDown,
                                EventCircleType.festival => commonCfg.festivalCoolDown,
                                _ => 0f
                            };

                            if (Module<EventCircleModule>.Instance.lastTriggerTime.TryGetValue(eventCircleTemplate.eventCircleType, out float lastTriggerTime))
                            {
                                // Example: with bullyCoolDown 30 and a last trigger at 100,
                                // totalTime 120 gives 20 < 30, so creation fails. At 130 the
                                // difference equals 30 and creation goes ahead.
                                if (Module<ProjectSchoolNs.TimeNs.TimeModule>.Instance.totalTime - lastTriggerTime < coolDown)
                                {
                                    OutPutNodeName = nameof(Node.outOnEventCircleFailed);
                                    End();
                                    return;
                                }
                            }
                            break;
                    }
                }

                // Passed unchanged to SetData, so a missing place reaches the circle as null.
                PlaceFinderTools.Place place = GetInputValue<PlaceFinderTools.Place>(nameof(Node.inputPlace), null);

                Dictionary<string, List<Zennerix.CharacterSystem.CharacterEntity>> getActor = null;
                if (this.Node.getActorTarget != null)
                {
                    getActor = new Dictionary<string, List<Zennerix.CharacterSystem.CharacterEntity>>();
                    for (int i = 0; i < this.Node.getActorTarget.Count; i++)
                    {
                        // The port name matches the list index. Entries with an empty role name or
                        // no entity are skipped. Several ports may share a role, which is why each
                        // role maps to a list of entities.
                        var entity = GetInputValue<Zennerix.CharacterSystem.CharacterEntity>(string.Format("{0} {1}", nameof(Node.getActorTarget), i));
                        string key = this.Node.getActorTarget[i];
                        if (string.IsNullOrEmpty(key)) continue;
                        if (entity == null) continue;
                        if (!getActor.ContainsKey(key))
                        {
                            getActor.Add(key, new List<Zennerix.CharacterSystem.CharacterEntity>());
                        }
                        getActor[key].Add(entity);
                    }


                    // Each actor definition in the template needs at least minMaxCount.x collected
                    // entities. Example: a role with minimum 2 and one supplied entity fails
                    // creation. This check runs only when getActorTarget is non-null.
                    if (Node.requireNecessaryActor)
                    {
                        foreach (var item_actor in eventCircleTemplate.Actors)
                        {
                            int currentNum = getActor.GetValueSafe(item_actor.actornName)?.Count ?? 0;

                            int min = item_actor.minMaxCount.x;
                            if (currentNum < min)
                            {
                                OutPutNodeName = nameof(Node.outOnEventCircleFailed);
                                End();
                                return;
                            }
                        }
                    }
                }

                List<MemoryLink> sources = null;
                if (this.Node.PorpertyTransfer != null)
                {
                    sources = new List<MemoryLink>();
                    for (int i = 0; i < this.Node.PorpertyTransfer.Count; i++)
                    {
                        // Unlike the actor ports, a null value is still added here, so sources
                        // stays index-aligned with PorpertyTransfer.
                        var entity = GetInputValue<object>(string.Format("{0} {1}", nameof(Node.PorpertyTransfer), i), null);
                        sources.Add(new MemoryLink(entity, this.Node.PorpertyTransfer[i]));
                    }
                }

                // The template is cloned, so every later setting goes to the new instance rather
                // than the template.
                currentInstance = UnityEngine.Object.Instantiate(eventCircleTemplate);

                if (Node.OverwridePriority != -1)
                {
                    currentInstance.priority = Node.OverwridePriority;
                }

                // The circle must outrank the graph that created it. When the graph's priority is
                // greater than or equal to the circle's, the circle gets the graph's priority + 1,
                // truncated. Example: graph 5 and circle 3 gives 6; graph 5 and circle 5 gives 6;
                // graph 5 and circle 8 keeps 8; graph 5.5 and circle 3 gives 6.
                if (this.CharacterBehaviourGraphBehaviour.Priority > currentInstance.priority)
                {
                    currentInstance.priority = (int)(this.CharacterBehaviourGraphBehaviour.Priority + 1);
                }
                else if (this.CharacterBehaviourGraphBehaviour.Priority == currentInstance.priority)
                {
                    currentInstance.priority = (int)(this.CharacterBehaviourGraphBehaviour.Priority + 1);
                }

                // Actors or sources reach SetData as null when the matching list field on the node
                // is null.
                currentInstance.SetData(place, getActor, sources?.ToArray());
                currentInstance.transform.position = this.CharacterEntity.Position;
                currentInstance.gameObject.SetActive(true);
                // The step also ends here when EndOnCreate is false but the create port is
                // connected. Only with both unset does it keep running, so OnUpdate can wait for
                // the circle to end or fail.
                if (Node.EndOnCreate || Node.GetOutputPort(nameof(Node.outOnEventCircleCreate)).IsConnected)
                {
                    OutPutNodeName = nameof(Node.outOnEventCircleCreate);
                    End();
                }
            }

            protected override void OnUpdate()
            {
                // Failure ends the step here and returns before the ended-state check below.
                if (currentInstance == null || currentInstance.isDestroy || currentInstance.state == EventCircleState.canceled || currentInstance.state == EventCircleState.fail)
                {
                    OutPutNodeName = nameof(Node.outOnEventCircleFailed);
                    End();
                    return;
                }

                // Any other state leaves the step running until a later update.
                if (currentInstance.state == EventCircleState.ended)
                {
                    OutPutNodeName = nameof(Node.outOnEventCircleEnd);
                    End();
                }
            }

        }
    }
}
