/*
 * Counts relationships whose rank, after a change reported by the relationship module, equals the
 * configured rank. The count can be limited to current characters whose job type is covered by the
 * jobType flags.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.RelationshipNs;
using UnityEngine;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;

namespace ProjectSchoolNs.StatisticsNs
{

    [System.Serializable]
    public class RelationRankStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private bool anyType;
        /// <summary>
        /// Used as a bit mask, so several job types can be combined.
        /// </summary>
        [SerializeField]
        private CharacterJobType jobType;
        [SerializeField]
        private RelationRank relationRank;

        protected override void OnSetup()
        {
            Module<RelationshipModule>.Instance.OnRelationRankChanged += OnRelationRankChanged;
        }

        protected override void OnShutdown()
        {
            Module<RelationshipModule>.Instance.OnRelationRankChanged -= OnRelationRankChanged;
        }

        private void OnRelationRankChanged(Relationship relationship)
        {
            if(relationship == null) return;
            // anyType skips the character and job checks, so only the rank is compared.
            if (anyType)
            {
                if (relationship.GetRank() == relationRank)
                {
                    AddOne();
                }
            }
            else
            {
                if(relationship.currentCharacter == null) return;
                if(relationship.currentCharacter.Job == null) return;
                // Passes only when every bit of the character's job type is also set in jobType;
                // e.g. a mask of 0b0110 accepts job type 0b0100 but rejects 0b0001.
                if((jobType & relationship.currentCharacter.Job.JobType) != relationship.currentCharacter.Job.JobType) return;
                if(relationship.GetRank() != relationRank) return;
                AddOne();
            }
        }
    }
}
