/*
 * Stores a value in the current mission's dynamic property table under Key. SetDataType rebuilds
 * Data as an empty value of the chosen element type and shape. OnAction writes Data into the
 * mission's properties, using the "DataInput" port value instead when one arrives.
 */
using System.Collections.Generic;
using Zennerix.Common;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(500)]
    public class SetDynamicPorperty : MissionActionNode
    {
        public string Key;
        public bool DataInput=false;
        public object Data;

        private void AddDataToPorperty()
        {
            CurrentMission.porperty.SetPorperty(Key, Data);
        }

        /// <summary>
        /// Maps the property type to a concrete type argument; a type outside the listed cases
        /// leaves Data unchanged.
        /// </summary>
        public void SetDataType(PorpertyObject.PorpertyType type, PorpertyObject.ValueType valueType)
        {
            switch (type)
            {
                case PorpertyObject.PorpertyType.Bool:
                    Data = SwitchValueType<bool>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Int:
                    Data = SwitchValueType<int>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Float:
                    Data = SwitchValueType<float>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Vector2:
                    Data = SwitchValueType<Vector2>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Vector2Int:
                    Data = SwitchValueType<Vector2Int>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Vector3:
                    Data = SwitchValueType<Vector3>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Vector3Int:
                    Data = SwitchValueType<Vector3Int>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Vector4:
                    Data = SwitchValueType<Vector4>(valueType);
                    break;
                case PorpertyObject.PorpertyType.Bounds:
                    Data = SwitchValueType<Bounds>(valueType);
                    break;
            }
        }

        /// <summary>
        /// Returns a fresh value of T in the chosen shape: default(T) for single, an empty array,
        /// or an empty list, so Int with list yields a new List&lt;int&gt;. Any other shape returns
        /// default(T) without assigning Data here, though SetDataType still stores the result.
        /// </summary>
        private object SwitchValueType<T>(PorpertyObject.ValueType type)
        {
            switch (type)
            {
                case PorpertyObject.ValueType.single: return Data = default(T);
                case PorpertyObject.ValueType.array: return Data = new T[0];
                case PorpertyObject.ValueType.list: return Data = new List<T>();
            }

            return default(T);
        }

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The current Data is the fallback, so an unconnected port writes the value prepared
            // in the node.
            Data = GetInputValue("DataInput", Data);
            CurrentMission.porperty.SetPorperty(Key, Data);
        }
    }
}
