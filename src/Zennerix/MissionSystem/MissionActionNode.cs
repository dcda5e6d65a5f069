/*
 * Base class for mission nodes that perform an action when an incoming link fires. Action guards
 * against completed nodes, lets NodeStateData and the subclass's OnAction each propose a new
 * state, and logs any exception instead of letting it escape. GetActor, Activate and TryAddEffect
 * give subclasses helpers for finding characters, driving the next node directly and adding to the
 * mission's effect list.
 */
using Zennerix.CharacterSystem;
using Zennerix.Common;
using System;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{

    public abstract class MissionActionNode : MissionGraphNode, I_MissionAction
    {
        [Node.OnlyLable]
        public MissionActionLink trigger;

        /// <summary>
        /// 执行动作
        /// </summary>
        protected abstract void OnAction(string portName, ref NodeStateType state);

        /// <summary>
        /// 执行动作
        /// </summary>
        public void Action(string portName)
        {
            try
            {
                // The state stored before the action is compared again after it, so a state
                // written directly during the action wins over the ref value.
                var oldState = NodeStateData.State;
                if (oldState == NodeStateType.Completed)
                {
                    return;
                }
                var targetState = oldState;
                NodeStateData.OnAction(portName);
                // Example: old state WaitRun, and the subclass sets targetState to Running. If
                // nothing wrote NodeStateData.State meanwhile, Running is stored. If a callback
                // already set it to Completed, the ref value is dropped.
                OnAction(portName, ref targetState);


                if (NodeStateData.State == oldState)
                {
                    NodeStateData.State = targetState;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

        }

        /// <summary>
        /// Looks first at the input port named by actor, then at the graph property with the same
        /// name, taking it only when it is a CharacterEntity. Returns null and logs an error when
        /// neither yields one.
        /// </summary>
        public CharacterEntity GetActor(string actor)
        {
            CharacterEntity value = GetInputValue<CharacterEntity>(actor);
            if (value == null)
            {
                var ppvalue = ((MissionGrph)graph).porperty.GetPorpertyValue(actor);
                if (ppvalue != null && ppvalue is CharacterEntity)
                {
                    value = (CharacterEntity)ppvalue;
                }
            }
            if (value == null)
            {
                Debug.LogError(graph.name + "的获取Actor" + actor + "失败");
            }
            return value;
        }
        /// <summary>
        /// Follows only the output port's Connection, the first link in XNode, and calls Action on
        /// that node with the field name of the connected port. A missing port, a missing link or a
        /// target that is not an I_MissionAction does nothing.
        /// </summary>
        public void Activate(string portName)
        {
            NodePort port = GetOutputPort(portName);
            NodePort nodePort = port?.Connection;
            if (nodePort?.node is I_MissionAction node)
            {
                node.Action(nodePort.fieldName);
            }
        }


        /// <summary>
        /// The effect is added only when the mission has an "effect list" property holding a
        /// List&lt;I_Effect&gt;. Otherwise it is dropped silently.
        /// </summary>
        protected void TryAddEffect(I_Effect effect)
        {
            if (CurrentMission.porperty.TryGetValue("effect list", out var value))
            {
                if (value.value is System.Collections.Generic.List<I_Effect> list)
                {
                    list.Add(effect);
                }
            }
        }
    }
}
