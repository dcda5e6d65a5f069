/*
 * Furniture behaviour for a club court: it holds inspector settings for club type, member count,
 * team count, training factors and badge-point placement. On load it finds the club and the court
 * for this furniture instance through ClubModule. It then restores the court's strategy category
 * and team state from JSON. SavePO returns null.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public class ClubCourtBehaviour : FurnitureBehaviour
    {
        public ClubType clubType;
        public int clubMemberCount;
        public int teamCount = 2;
        public float strategyTrainProficiencyFactor = 1f;
        public float abilityTrainEffect;

        public GameObject SelfSchoolBadgePoint;
        public GameObject TargetSchoolBadgePoint;
        public Vector3 PointOffset;
        public Transform[] positionsOverwride;
        public float PointScale = 1f;

        private string tempPO;

        public override string SavePO()
        {
            return default;
        }

        public override void LoadPO(string str)
        {
            // Each early return leaves the court as it was, whether the string is blank or the
            // club or court cannot be found.
            if (string.IsNullOrWhiteSpace(str)) return;
            if (!Module<ClubModule>.Instance.TryGetClub(clubType, out ClubBase club)) return;
            if (!Module<ClubModule>.Instance.TryGetClubCourtByFurnitureId(club.Id, CurrentFurniture.InstanceId, out IClubTrainCourt court)) return;

            PO po = JsonUtility.FromJson<PO>(str);

            // The strategy category is applied even when the team data below is rejected.
            if (Module<ClubModule>.Instance.TryGetStrategyCategoryRuntime(po.strategyCategoryID, out IClubStrategyCategoryRuntime strategyCategoryRuntime))
            {
                court.SetStrategyCategoryRuntime(strategyCategoryRuntime);
            }
            // Team data loads only when its count equals teamCount. Team indexes missing from
            // court.Teams are skipped.
            if (po.teamPOs?.Length == teamCount && teamCount > 0)
            {
                for (int i = 0; i < po.teamPOs.Length; i++)
                {
                    if (court.Teams.TryGetValue(i, out ClubTeam team))
                    {
                        team.LoadPO(po.teamPOs[i]);
                    }
                }
            }
        }

        public override void OnFurnitureLevelUp(FurnitureInstance oldFurniture)
        {
            base.OnFurnitureLevelUp(oldFurniture);
        }

        /// <summary>
        /// Its field names are the keys JsonUtility matches when parsing the stored string.
        /// </summary>
        [Serializable]
        class PO
        {
            public long strategyCategoryID;
            public TeamPO[] teamPOs;
        }
    }
}
