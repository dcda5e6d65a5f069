/*
 * Serializable pair that identifies a job slot by job number and slot id.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public struct CharacterJobSlotInfo
    {
        /// <summary>
        /// 工作号
        /// </summary>
        public JobNumber JobNumber;

        /// <summary>
        /// 工作点Id
        /// </summary>
        public long SlotId;
    }
}
