/*
 * Config entries for ranked schools in club matches, a friendly school picked through a selector
 * with a rank and a fake school with a plain id, plus a member-less marker attribute.
 */
using ProjectSchoolNs.OtherForcesNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    [Serializable]
    public class ClubFriendlySchoolRankConfig : ClubSchoolRankConfig
    {
        [FriendlySchoolSelector]
        public long schoolID;
        [Tooltip("排名,从1开始")]
        public int rank = 1;
    }

    [Serializable]
    public class ClubFakeSchoolRankConfig : ClubSchoolRankConfig
    {
        public long schoolID;
    }

    /// <summary>
    /// Can mark properties, fields and parameters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
    public class ClubConfigSelectorAttribute : Attribute { }

}
