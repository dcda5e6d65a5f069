/*
 * Shows a sampler in use: 卖价 returns 售价 times 折损系数.TargetValue, so 100 × 0.8 gives 80.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class GameFactorExample : MonoBehaviour
    {
        public GameFactorSampler 折损系数;

        public float 售价;
        public float 卖价 { get => 售价 * 折损系数.TargetValue; }
    }
}
