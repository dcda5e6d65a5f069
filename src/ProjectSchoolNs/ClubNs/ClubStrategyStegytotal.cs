/*
 * A runtime view of one strategy. It exposes the asset's data, turns position slots into world
 * points and yaw angles for a court, and counts how many members each job needs. Placement methods
 * take a transform matrix and an optional court. A court's PositionsOverwrite entries replace
 * asset positions by slot index; otherwise the asset point is scaled and offset by the court.
 * ClubStrategyRuntime builds the job count once from Positions and caches it.
 */
using System.Collections.Generic;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public interface IClubStrategyRuntime
    {
        string Name { get; }
        UnityEngine.Sprite Icon { get; }
        UnityEngine.Sprite PreviewIcon { get; } 
        int UnlockLevel { get; } 
        StrategyPosition[] Positions { get; } 
        (MemberJobDefinition job, int num)[] Jobs { get; } 
        IClubStrategyCategoryRuntime Category { get; }

        public Vector3 GetPositionPoint(int index, IClubCourt clubCourt, Matrix4x4 m4, bool revarse = false)
        {
            Vector3 pos = Positions[index].point;
            // Reversing mirrors the slot across local Z, so (1, 0, 2) becomes (1, 0, -2). The same
            // flip is applied to an overwrite position.
            if (revarse)
                pos.z *= -1;
            if (clubCourt == null)
                return m4.MultiplyPoint(pos);

            if (clubCourt.PositionsOverwrite !=null && clubCourt.PositionsOverwrite.Length > index)
            {
                pos = clubCourt.PositionsOverwrite[index].localPosition;
                if (revarse)
                    pos.z *= -1;
                return m4.MultiplyPoint(pos);
            }

            // Scale is applied before the matrix, and the offset is turned as a direction only.
            // With PointScale 2, the point (1, 0, -2) maps as (2, 0, -4) plus the rotated offset.
            return m4.MultiplyPoint(pos * clubCourt.PointScale) + m4.MultiplyVector(clubCourt.PointOffset);
        }

        /// <summary>
        /// Returns the given default unchanged, not rotated by the matrix, unless the court
        /// overrides this slot.
        /// </summary>
        public float GeRotationPoint(int index, IClubCourt clubCourt, Matrix4x4 m4, float defualt)
        {
            if (clubCourt == null)
                return defualt;

            if (clubCourt.PositionsOverwrite !=null && clubCourt.PositionsOverwrite.Length > index)
            {
                return (m4.rotation * clubCourt.PositionsOverwrite[index].rotation).eulerAngles.y;
            }

            return defualt;
        }
        public float GeRotationPoint(int index, IClubCourt clubCourt, Matrix4x4 m4)
        {
            float rotY = Positions[index].RotY;
            if (clubCourt == null)
                return (m4.rotation * Quaternion.Euler(0, rotY, 0)).eulerAngles.y;

            if (clubCourt.PositionsOverwrite !=null && clubCourt.PositionsOverwrite.Length > index)
            {
                return (m4.rotation * clubCourt.PositionsOverwrite[index].rotation).eulerAngles.y;
            }

            return (m4.rotation * Quaternion.Euler(0, rotY, 0)).eulerAngles.y;
        }

        public static (MemberJobDefinition job, int num)[] CreateJobs(ClubBase club,
            IClubStrategyRuntime clubStrategyRuntime)
        {
            // The pooled dictionary goes back to the pool when the scope ends, so it is converted
            // to a tuple array before returning.
            using var table = CollectionPool.GetCollectionScope(out Dictionary<MemberJobDefinition, int> jobs);
            foreach (var position in clubStrategyRuntime.Positions)
            {
                // Each position contributes 1 for the job at its jobIndex in the club config.
                var memberJobDefinition = club.ClubConfig.jobDefinitions[position.jobIndex];
                jobs.AddValueUnsafe(memberJobDefinition, 1);
            }

            return jobs.ToTuples();
        }
    }

    public class ClubStrategyRuntime : IClubStrategyRuntime
    {
        private readonly ClubBase club;
        private readonly ClubStrategy strategy;
        private readonly IClubStrategyCategoryRuntime clubStrategyCategoryRuntime;
        public ClubStrategy Strategy => strategy;
        private (MemberJobDefinition job, int num)[] jobs;

        public string Name => strategy.Name;
        public UnityEngine.Sprite Icon => strategy.Icon;
        public UnityEngine.Sprite PreviewIcon => strategy.PreviewIcon;
        public int UnlockLevel => strategy.UnlockLevel;
        public StrategyPosition[] Positions => strategy.Positions;
        public IClubStrategyCategoryRuntime Category => clubStrategyCategoryRuntime;
        /// <summary>
        /// Built on first read and cached, so later changes to Positions do not update it.
        /// </summary>
        public (MemberJobDefinition job, int num)[] Jobs => jobs ??= IClubStrategyRuntime.CreateJobs(club, this);

        public ClubStrategyRuntime(ClubBase club, IClubStrategyCategoryRuntime clubStrategyCategoryRuntime, ClubStrategy strategy)
        {
            this.club = club;
            this.strategy = strategy;
            this.clubStrategyCategoryRuntime = clubStrategyCategoryRuntime;
        }
    }
}
