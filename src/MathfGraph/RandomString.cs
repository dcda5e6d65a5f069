/*
 * Picks one I18nText entry by weight and returns either its localized text or its raw Value,
 * depending on ToI18n.
 */
using ProjectSchoolNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(250)]
    public class RandomString : ValueGetNodeBase
    {
        public string outValue;

        public bool ToI18n = true;
        
        [I18nText(true , IsTrueCondition = nameof(ToI18n))]
        public PS[] stringListI18n;
        
        protected override object OnGetValue(NodePort port)
        {
            // Weights are copied out of the PS entries into a float array for
            // ProbabilityTool.GetCurOne.
            var list = new float[stringListI18n.Length];
            for (int i = 0; i < stringListI18n.Length; i++)
            {
                list[i] = stringListI18n[i].P;
            }

            var ci = ProbabilityTool.GetCurOne(list);
            if (ToI18n)
                return stringListI18n[ci].Text.GetText();
            
            return stringListI18n[ci].Text.Value;
        }

        [System.Serializable]
        public struct PS
        {
            /// <summary>
            /// Weight of this entry in the draw.
            /// </summary>
            public float P;
            public I18nText Text;
        }
    }
}
