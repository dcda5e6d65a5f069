/*
 * Serializable achievement reward, holding only a currency packet.
 */
using ProjectSchoolNs.SchoolNs;
using System;

namespace ProjectSchoolNs.AchievementNs
{
    [Serializable]
    public struct AchievementReward
    {
        public CurrencyPacket CurrencyPacket;
    }
}
