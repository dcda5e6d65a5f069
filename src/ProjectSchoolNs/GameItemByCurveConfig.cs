/*
 * Picks a game item for a level, reading each entry's weight from its own probability curve at
 * that level.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "DataTable/GameItem/GameItemByCurveConfig", fileName = "GameItemByCurveConfig")]
    public class GameItemByCurveConfig : ScriptableObject
    {
        public List<GameItemConfig> dataConfig = new List<GameItemConfig>();

        [System.Serializable]
        public class GameItemConfig
        {
            public AnimationCurve probability;
            public GameItemNs.GameItem item;

            [System.NonSerialized]
            public float p;
        }

        /// <summary>
        /// Returns null when dataConfig is null or every curve gives 0; otherwise the values go to
        /// ProbabilityTool.GetCurOne and the item at its returned index is used.
        /// </summary>
        public GameItemNs.GameItem Evaluate(float level)
        {
            if(dataConfig == null)
                return null;
            List<float> probilitys = new List<float>();
            bool isAllDisable = true;
            foreach (var item in dataConfig)
            {
                var p = item.probability.Evaluate(level);
                probilitys.Add(p);
                if (p != 0)
                    isAllDisable = false;
            }

            if (isAllDisable)
                return null;

            int r = ProbabilityTool.GetCurOne(probilitys);

            return dataConfig[r].item;
        }

        private void CalculateProbility(int level)
        {
            // Normalises the curve values into p, so values 1 and 3 give 0.25 and 0.75.
            var sum = dataConfig.Sum(item => item.probability.Evaluate(level));
            foreach (var item in dataConfig)
            {
                item.p = item.probability.Evaluate(level) / sum;
            }
        }
    }
}
