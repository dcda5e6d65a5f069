/*
 * Defines two group character event effects that feed the relationship module. One raises or
 * lowers relation between every pair in a group, and the other makes two characters lovers. Both
 * reach RelationshipModule through Module<RelationshipModule>.Instance, which updates both
 * directed records of a pair. Their single-character Invoke overrides do nothing.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.GameItemSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.CharacterNs;
using System.Collections.Generic;

namespace ProjectSchoolNs.RelationshipNs
{
    public class AddRelationEffect : CharacterEventEffect
    {
        /// <summary>
        /// Passed unchanged to ModifyRelation, and useAttraction lets that method scale it by the
        /// pair's attraction toward each other.
        /// </summary>
        public float ModifyValue = 1;
        public bool useAttraction;

        protected override bool isGroupEffect => true;

        public override void Invoke(CharacterEntity character)
        {
        }

        /// <summary>
        /// Visits each unordered pair once because j starts after i, so three characters give three
        /// calls. ModifyRelation itself updates both directions, so no pair is changed twice. A
        /// null list does nothing.
        /// </summary>
        protected override void InvokeGroup(List<CharacterEntity> list)
        {
            if (list != null)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    var c1 = list[i];
                    for (var j = i + 1; j < list.Count; j++)
                    {
                        var c2 = list[j];

                        Module<RelationshipModule>.Instance.ModifyRelation(c1.CharacterInfo, c2.CharacterInfo, ModifyValue, useAttraction);
                    }
                }
            }
        }
    }

    public class BecomeLoverEffect : CharacterEventEffect
    {
        protected override bool isGroupEffect => true;

        public override void Invoke(I_FollowableTarget t1, I_FollowableTarget t2)
        {
            if (t1 is CharacterEntity c1 && t2 is CharacterEntity c2)
            {
                // 师生之间或同性之间无法成为情侣
                if ((c1.Job.JobType == CharacterJobType.student || c2.Job.JobType == CharacterJobType.student) && c1.Job.JobType != c2.Job.JobType || c1.CharacterInfo.Sex == c2.CharacterInfo.Sex)
                {
                    // Reached when a student is paired with someone of another job type, or when
                    // both share the same Sex. && binds tighter than ||, so the sex check applies
                    // to every pair. Otherwise relation is raised by 5000 before the love rank is
                    // set.
                    return;
                }
                Module<RelationshipModule>.Instance.ModifyRelation(c1.CharacterInfo, c2.CharacterInfo, 5000, false);
                Module<RelationshipModule>.Instance.SetLoveRelation(c1.CharacterInfo, c2.CharacterInfo, LoveRank.Lover);
            }
        }

        /// <summary>
        /// Item path: it rejects only pairs where a student meets another job type, and it does not
        /// add the 5000 relation. SetLoveRelation still refuses if either character already has a
        /// lover.
        /// </summary>
        public virtual void InvokeFromItem(I_FollowableTarget target1, I_FollowableTarget target2, GameItemInstance useItem)
        {
            if (target1 is CharacterEntity c1 && target2 is CharacterEntity c2)
            {
                // 师生之间无法成为情侣
                if (c1.Job.JobType == CharacterJobType.student || c2.Job.JobType == CharacterJobType.student)
                {
                    if (c1.Job.JobType != c2.Job.JobType)
                    {
                        return;
                    }
                }
                Module<RelationshipModule>.Instance.SetLoveRelation(c1.CharacterInfo, c2.CharacterInfo, LoveRank.Lover);
            }
        }

        public override void Invoke(CharacterEntity character)
        {
        }

        protected override void InvokeGroup(List<CharacterEntity> characters)
        {
        }
    }
}
