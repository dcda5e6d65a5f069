using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    using GameItemNs;

    /// <summary>
    /// Holds designer-set thresholds that SchoolBagModule copies at load into its runtime reward
    /// list.
    /// </summary>
    [CreateAssetMenu(menuName = "Create SchoolBagModuleConfig", fileName = "SchoolBagModuleConfig")]
    public class SchoolBagModuleConfig : ScriptableObject, IConfig
    {
        public List<ConfiscateCounterReward> ConfiscateCounterRewardList;
    }

    [Serializable]
    public class ConfiscateCounterReward
    {
        /// <summary>
        /// Stored in the save's triggered list, so changing an id re-arms a reward that was already
        /// given.
        /// </summary>
        [UniqueId]
        public long id;

        /// <summary>
        /// Compared against confiscated item template ids, not instance ids.
        /// </summary>
        [ItemSelector]
        public long itemType;
        public int needCount;

        [MissionSelector]
        public long triggerMission;
    }
}
