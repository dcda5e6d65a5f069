/*
 * Produces an item in one of three ways chosen by type: a weighted pick from GameItemList, a
 * uniform pick from gameItemGroup, or gameItemCurveGroup evaluated at the school's level.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;
using XNode;
using Random = UnityEngine.Random;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class RandomGameItem : ValueGetNodeBase
    {
        public enum Type
        {
            itemAndProbability,
            GroupConfig,
            GroupCurveConfig,
        }

        public Type type;
        public (float, GameItem)[] GameItemList;

        public Zennerix.GameItemSystem.GameItemGroup gameItemGroup;

        public GameItemByCurveConfig gameItemCurveGroup;

        public bool smoothLevel;

        public GameItem outValue;

        protected override object OnGetValue(NodePort port)
        {
            switch (type)
            {
                case Type.itemAndProbability:
                    return ProbabilityTool.GetCurOne(GameItemList, (a => a.Item1)).Item2;
                case Type.GroupConfig:
                    if (gameItemGroup != null && gameItemGroup.itemGroup.Count > 0)
                    {
                        // Integer Random.Range excludes its max, so indices run from 0 to Count -
                        // 1; a null or empty group falls through to null.
                        return gameItemGroup.itemGroup[UnityEngine.Random.Range(0, gameItemGroup.itemGroup.Count)];
                    }

                    break;
                case Type.GroupCurveConfig:
                    if (gameItemCurveGroup != null)
                    {
                        // smoothLevel switches the curve input from schoolLv to SmoothLv.
                        if (smoothLevel)
                            return gameItemCurveGroup.Evaluate(Module<SchoolModule>.Instance.SmoothLv);
                        return gameItemCurveGroup.Evaluate(Module<SchoolModule>.Instance.schoolLv);
                    }

                    break;
            }

            // Reached by GroupConfig and GroupCurveConfig when their config is missing, and by any
            // type outside the enum.
            return null;
        }
    }
}
