/*
 * Holds one node's saved state: its id, how many times it has acted, and its NodeStateType. It
 * also reads and writes named values in the owning graph's shared dynamic property store, under
 * keys prefixed with the node id. MissionGraph must be set for those values to work.
 */
using Zennerix.Common;
using Newtonsoft.Json;
using System;
using XNode;

namespace Zennerix.MissionSystem
{
    [Serializable]
    public class MissionGraphNodeStateData
    {
        private string prefix;
        [UnityEngine.SerializeField]
        long id;
        public long Id => id;

        [UnityEngine.SerializeField]
        int actionNumber;
        public int ActionNumber => actionNumber;
        [UnityEngine.SerializeField]
        NodeStateType state;
        public NodeStateType State { get => state; set => state = value; }

        public MissionGrph MissionGraph { get; set; }

        /// <summary>
        /// Leaves id at 0, so keys start with "0_" unless id is filled in by deserialization.
        /// </summary>
        public MissionGraphNodeStateData()
        {
        }

        public MissionGraphNodeStateData(long id)
        {
            this.id = id;
        }

        public void OnAction(string portName)
        {
            // Each call adds one, whichever port fired.
            actionNumber++;
        }

        public DynamicPorperty DynamicProperty
        {
            get
            {
                if(!MissionGraph)
                    return null;
                return MissionGraph.porperty;
            }
        }

        public T GetValue<T>(string name, T defaultValue)
        {
            // Without a graph, reads return defaultValue and writes or clears do nothing.
            if(DynamicProperty == null)
                return defaultValue;
            if(string.IsNullOrEmpty(prefix))
            {
                // The prefix is built from id on first use; for example, id 42 and name "count"
                // give the key "42_count".
                prefix = id.ToString();
            }
            return DynamicProperty.GetPorpertyValue(prefix + "_" + name, defaultValue);
        }
        public void SetValue<T>(string name, T value)
        {
            if(DynamicProperty == null)
                return;
            if(string.IsNullOrEmpty(prefix))
            {
                prefix = id.ToString();
            }
            DynamicProperty.SetPorperty(prefix + "_" + name, value);
        }
        public void ClearValue(string name)
        {
            if(DynamicProperty == null)
                return;
            if(string.IsNullOrEmpty(prefix))
            {
                prefix = id.ToString();
            }
            DynamicProperty.RemovePorperty(prefix + "_" + name);
        }
    }
}
