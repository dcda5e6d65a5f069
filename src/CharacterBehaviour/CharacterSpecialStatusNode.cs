/*
 * Graph node that keeps a CharacterCommonStatus on the character while it runs and picks the exit
 * port by how it ends. On start the behaviour sets a copy of the node's status as the character's
 * special status. It wires each button, and the balloon when overrideOnClick is set, to end the
 * node through a named port. In Keep mode it waits for the BreakCondition input; in Pass mode it
 * drives a sub-behaviour from subBehaviourPort. A positive duration ends the node through Timeout.
 * The status is cleared on end and, depending on flags, when the whole graph behaviour finishes.
 */
using FrameworkNs;
using ProjectSchoolNs;
using FrameworkNs.UtilitiesNs;
using XNode;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Zennerix;

namespace CharacterBehaviour
{
    [NodeWidth(600)]
    public class CharacterSpecialStatusNode : AbstractCharacterBehaviourNode

    {


        [UnityEngine.HideInInspector]
        public NodeFlowType _nodeFlowType;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CharacterSpecialStatusNodeBehaviour();
        }
        /// <summary>
        /// Keep holds flow in this node until a break, timeout or click. Pass also runs the
        /// connected sub-behaviour each update.
        /// </summary>
        public enum NodeFlowType 
        { 
            Keep,
            Pass
        }

        public NodeFlowType nodeFlowType
        {
            get => _nodeFlowType;
            set => _nodeFlowType = value;
        }
        bool hasDuration => duration > 0;
        bool isKeep => nodeFlowType == NodeFlowType.Keep;
        public class CharacterSpecialStatusNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CharacterSpecialStatusNode>
        {
            bool BreakCondition = default;
            CharacterCommonStatus currentState = null;

            ICharacterSubBehaviour characterSubBehaviour = null;

            public float curDuration = 0f;


            protected override void OnStart()
            {
                curDuration = 0;
                // With no status configured, any existing special status is cleared and the node
                // ends at once without an output name.
                if (Node.currentState==null)
                {
                    CharacterEntity.SetSpecialStatus(null);
                    End();
                    return;
                }

                // Everything wired below and re-applied in OnResume is the object CopyObject
                // returns, not Node.currentState itself.
                currentState = CopyObject<CharacterCommonStatus>(Node.currentState);
                BreakCondition = false;
                CharacterEntity.SetSpecialStatus(currentState);

                if (!currentState.ButtonsConfig.IsNullOrEmpty())
                {
                    for (int i = 0; i < currentState.ButtonsConfig.Length; i++)
                    {
                        // The for-loop variable is shared by all iterations' lambdas. Without
                        // tempI, every handler would read i after the loop (equal to Length) and
                        // index past the array.
                        var tempI = i;
                        currentState.ButtonsConfig[tempI].OnClick = () =>
                        {
                            // The node continues through the port named after the clicked button's
                            // text.
                            OutPutNodeName = currentState.ButtonsConfig[tempI].text;
                            End();
                        };
                    }

                    // The balloon is read after SetSpecialStatus and only inside this block, so
                    // with no buttons configured the balloon keeps its own click handler.
                    var balloon = currentState.Balloon;
                    if(balloon && Node.overrideOnClick){
                        // Plain assignment replaces all handlers, including the select-and-focus
                        // one added in GenBalloon, so a click only leaves through "onClick".
                        balloon.OnClick = () =>
                        {
                            OutPutNodeName = "onClick";
                            End();
                        };
                    }
                    
                }

                if (Node.nodeFlowType == NodeFlowType.Pass)
                {
                    if (Node.RemoveStateOnEndBehaviour)
                    {
                        // Removing before adding keeps a single subscription when the node starts
                        // more than once.
                        CharacterBehaviourGraphBehaviour.OnBehaviourFinish -= RemoveState;
                        CharacterBehaviourGraphBehaviour.OnBehaviourFinish += RemoveState;
                    }

                    // The sub-behaviour is fetched only in Pass mode and may be null, which the
                    // later ?. calls allow for.
                    characterSubBehaviour = TryGetSubBehavior("subBehaviourPort");
                }

                // Unless KeepStateOnBehaviourEnd is set, finishing the graph behaviour clears the
                // status even if this node never reaches OnEnd.
                if (!Node.KeepStateOnBehaviourEnd)
                {
                    CharacterBehaviourGraphBehaviour.OnBehaviourFinish -= StopStatus;
                    CharacterBehaviourGraphBehaviour.OnBehaviourFinish += StopStatus;
                }
            }

            void StopStatus()
            {
                CharacterEntity.SetSpecialStatus(null);
            }

            /// <summary>
            /// Clears the special status when the graph behaviour finishes.
            /// </summary>
            void RemoveState()
            {
                // The null-conditional call tolerates the entity being gone when the finish event
                // fires.
                CharacterEntity?.SetSpecialStatus(null);
            }

            protected override void OnUpdate()
            {
                // Example: with duration 10, after 4 seconds precent is 0.4 and a rescue balloon
                // shows 0.6. At 10 seconds precent reaches 1 and the node leaves through Timeout.
                // A duration of 0 or the default -1 never times out.
                if (Node.duration > 0)
                {
                    curDuration += DeltaTime;
                    var precent = curDuration / Node.duration;
                    if (precent >= 1)
                    {
                        OutPutNodeName = "Timeout";
                        End();
                        return;
                    }
                    else
                    {
                        if (currentState.Balloon is RescueBalloon rescueBalloon)
                        {
                            rescueBalloon.SetProgress(1 - precent);
                        }
                    }
                }

                if (Node.nodeFlowType == NodeFlowType.Keep)
                {
                    // The input is re-read every update and falls back to false when nothing is
                    // connected.
                    BreakCondition = GetInputValue<bool>(nameof(BreakCondition), false);

                    if (BreakCondition)
                    {
                        OutPutNodeName = "Break";
                        End();
                    }
                    // Keep mode returns here, so a sub-behaviour is never updated in that mode.
                    return;
                }
                else
                {
                    characterSubBehaviour?.Update();
                    
                    if (Node.endOnSubBahaviourEnd)
                    {
                        // With no sub-behaviour connected, the ?. yields null, so the node ends on
                        // its first update, without an output name.
                        if (characterSubBehaviour?.CurrentNodeBehaviour == null)
                        {
                            End();
                        }
                    }
                }
            }

            protected override void OnEnd()
            {
                if(CharacterEntity != null )
                {
                    CharacterEntity.SetSpecialStatus(null);
                    // For a selected character, selection is cleared and set again so the map
                    // selection is applied afresh after the status is removed.
                    if(Module<MapModule>.Instance.MapSelecterSubModule.selectTarget == CharacterEntity)
                    {
                        Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
                        Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(CharacterEntity);
                    }
                }
                characterSubBehaviour?.End();
                characterSubBehaviour = null;
            }

            /// <summary>
            /// Only Keep mode clears the status while paused; in Pass mode it stays visible.
            /// OnResume re-applies the same copied status.
            /// </summary>
            protected override void OnPause()
            {
                if (Node.nodeFlowType == NodeFlowType.Keep)
                {
                    CharacterEntity.SetSpecialStatus(null);
                }
            }

            protected override void OnResume()
            {
                if (Node.nodeFlowType == NodeFlowType.Keep)
                {
                    CharacterEntity.SetSpecialStatus(currentState);
                }
            }
        }
        public Empty inNode;
        public bool endOnSubBahaviourEnd = true;
        /// <summary>
        /// The default -1 disables the timeout; see OnUpdate.
        /// </summary>
        public float duration = -1;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty Timeout;

        [Output(connectionType = ConnectionType.Multiple)]
        public Empty Break;
        public SubBehaviorPort subBehaviourPort;
        public bool BreakCondition = default;

        [I18nText(true)]
        public CharacterCommonStatus currentState = default;



        public bool KeepStateOnBehaviourEnd = false;
        public bool overrideOnClick = false;
        public Empty onClick;
        
        /// <summary>
        /// Only takes effect in Pass mode, where the RemoveState subscription is made.
        /// </summary>
        public bool RemoveStateOnEndBehaviour = false;
    }
}
