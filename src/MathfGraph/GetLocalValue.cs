/*
 * Reads a value saved in Unity PlayerPrefs under a key built from VariableName, typed by
 * valueType. InitValue sets DefaultValue to an empty or zero value of that type, and OnGetValue
 * hands it to the PlayerPrefs getter as the fallback for a key that has never been saved.
 */
using FrameworkNs;
using ProjectSchoolNs;
using FrameworkNs.Serializtion.SVCNs;
using UnityEngine;
using XNode;

/// <summary>
/// 读取本地存档
/// </summary>
namespace MathfGraph
{


    [Node.NodeWidth(300)]
    public class GetLocalValue : MissionMathNodeBase
    {
        /// <summary>
        /// Key template: a VariableName of Score reads the key GAME_LOCAL_VALUE_Score.
        /// </summary>
        public const string Formart = "GAME_LOCAL_VALUE_{0}";
        public string VariableName;

        public enum LocalValueType
        {
            String,
            Float,
            Int,
            Bool
        }
        [SerializeField]
        LocalValueType valueType;

        /// <summary>
        /// 默认值
        /// </summary>
        public object DefaultValue;

        public float value;
        /// <summary>
        /// Run after changing valueType: OnGetValue unboxes DefaultValue to float or int, and a
        /// null or differently typed default throws there.
        /// </summary>
        public void InitValue()
        {
            switch (valueType)
            {
                case LocalValueType.String:
                    DefaultValue = "";
                    break;
                case LocalValueType.Float:
                    DefaultValue = 0f;
                    break;
                case LocalValueType.Int:
                    DefaultValue = 0;
                    break;
                case LocalValueType.Bool:
                    DefaultValue = false;
                    break;
                default:
                    break;
            }
        }
        protected override object OnGetValue(NodePort port)
        {
            string saveVaraibleName = string.Format(Formart, VariableName);
            switch (valueType)
            {
                case LocalValueType.String:
                    return PlayerPrefs.GetString(saveVaraibleName, DefaultValue as string);
                case LocalValueType.Float:
                    return PlayerPrefs.GetFloat(saveVaraibleName, (float)DefaultValue);
                case LocalValueType.Int:
                    return PlayerPrefs.GetInt(saveVaraibleName, (int)DefaultValue);
                case LocalValueType.Bool:
                    // Bools are stored as text: the saved string, or the default's ToString, is
                    // parsed with bool.TryParse, and anything that does not parse yields false.
                    return bool.TryParse(PlayerPrefs.GetString(saveVaraibleName, DefaultValue?.ToString()), out var r) && r;
                default:
                    break;
            }
            return null;
        }
    }
}
