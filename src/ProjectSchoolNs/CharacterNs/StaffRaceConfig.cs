/*
 * Abstract base config for a staff race, holding an id, a rank, certificate slots and ranges for
 * age, management difficulty, salary offset and cultivating ability. Each CertificateRandomConfig
 * is one slot that picks a certificate at random from its weighted pool.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.School.CertificateSystem;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public abstract class StaffRaceConfig : ScriptableObject
    {
        [UniqueId] public long id;

        [Tooltip("等级")] public int Rank = 1;

        public List<CertificateRandomConfig> certificateSlots;
        public Vector2 ManagementDifficultyRange = new(5, 5);
        public Vector2Int AgeRange = new(22, 55);
        public Vector2 InitialSalaryOffsetRange = new(0.9f, 1.1f);
        public Vector2 CultivatingAbilityRange = new(1, 1);
        /// <summary>
        /// Rolls a fresh value from CultivatingAbilityRange on each read.
        /// </summary>
        public float RollCultivatingAbility => CydaLin.Kit.RandomVector2(CultivatingAbilityRange);
    }

    [Serializable]
    public struct CertificateRandomConfig
    {
        public RandomListItem<CertificateData>[] pool;

        /// <summary>
        /// Each call draws independently through ProbabilityTool, so repeated calls may return
        /// different certificates.
        /// </summary>
        public CertificateData GetData()
        {
            return ProbabilityTool.GetRandomOne(pool);
        }
    }
}
