/*
 * Holds one talk block chosen for a key name and an optional follow target. Its weight is read
 * either from the block's weightByDuration curve at CurretDuration or from the block's fixed
 * staticWeight.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using Fenbemex;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.TalkNs
{
    public class TalkInstance
    {
        public string KeyName;
        public TalkModule.TalkBlock Block;
        public I_FollowableTarget Target;

        public float CurretDuration;
        public bool IsDynamicWeight;
        public float Weight;

        public TalkInstance(string keyName, TalkModule.TalkBlock block, I_FollowableTarget target = null)
        {
            this.KeyName = keyName;
            this.Block = block;
            this.Target = target;
            CurretDuration = 0;
            // Decided once, here. A null curve or a curve with no keys keeps the weight static for
            // the life of the instance.
            IsDynamicWeight = Block.weightByDuration != null && Block.weightByDuration.length > 0;
            UpdateWeight();
        }

        /// <summary>
        /// 更新权重
        /// </summary>
        public void UpdateWeight()
        {
            // CurretDuration is not advanced here. Callers change it and then call this method to
            // refresh Weight.
            if (IsDynamicWeight)
            {
                Weight = Block.weightByDuration.Evaluate(CurretDuration);
            }
            else
            {
                Weight = Block.staticWeight;
            }
        }
    }
}
