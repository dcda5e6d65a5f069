/*
 * Serializable statistic record: a long id and an unsigned value.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [Serializable]
    public struct StatisticalElement_PO
    {
        public long Id;
        public ulong Value;
    }
}
