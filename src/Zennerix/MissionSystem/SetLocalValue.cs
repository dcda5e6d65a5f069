/*
 * Saves one value to PlayerPrefs, under the key GAME_LOCAL_VALUE_ followed by VariableName, using
 * the store call that matches ValueType. InitValue resets Value to a default of that type, and the
 * unboxing casts in OnAction depend on this.
 */
using UnityEngine;
using static MathfGraph.GetLocalValue;
using UnityEngine.Events;
using LitJson;
using XNode;

namespace Zennerix.MissionSystem
{
    //设置本地储存，用于再次开始游戏的时候获得该变量设置的内容
    public class SetLocalValue : MissionActionNode
    {
        //输入的变量获得
        public string VariableName;

        //返回值的类型
        public LocalValueType ValueType;

        /// <summary>
        /// Value is boxed as object. For Float it must hold a float and for Int an int, because
        /// (float)Value on a boxed int throws InvalidCastException.
        /// </summary>
        public object Value;

        public void InitValue()
        {
            switch (ValueType)
            {
                case LocalValueType.String:
                    Value = "";
                    break;
                case LocalValueType.Float:
                    Value = 0f;
                    break;
                case LocalValueType.Int:
                    Value = 0;
                    break;
                case LocalValueType.Bool:
                    Value = false;
                    break;
            }
        }

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // With VariableName "score", the key is GAME_LOCAL_VALUE_score.
            var key = "GAME_LOCAL_VALUE_" + VariableName;

            switch (ValueType)
            {
                case LocalValueType.String:
                    PlayerPrefs.SetString(key, Value as string);
                    break;
                case LocalValueType.Float:
                    PlayerPrefs.SetFloat(key, (float)Value);
                    break;
                case LocalValueType.Int:
                    PlayerPrefs.SetInt(key, (int)Value);
                    break;
                case LocalValueType.Bool:
                    // Bool is stored as a string, so true is saved as "True".
                    PlayerPrefs.SetString(key, Value.ToString());
                    break;
            }
        }
    }
}
