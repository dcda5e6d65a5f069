/*
 * Runs a court for a built-in club whose settings live on a ClubCourtBehaviour in the scene.
 * Anchor, scale, offset, position overrides and badge point are all forwarded from that behaviour.
 * The first constructor builds the court config from the behaviour's values, with no furniture and
 * FurnitureId -1. The second takes furniture and config as given. InitGame picks the mini-game
 * from the behaviour's club type, not from the requested game type, and ReleaseGame clears it.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.ClubNs.BasketballNs;
using ProjectSchoolNs.ClubNs.MusicClubNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs
{
    public sealed class InternalClubCourt : ClubCourtBase
    {
        private readonly ClubCourtBehaviour clubCourtBehaviour;

        public override float PointScale => clubCourtBehaviour.PointScale;
        public override Vector3 PointOffset => clubCourtBehaviour.PointOffset;
        public override Transform[] PositionsOverwrite => clubCourtBehaviour.positionsOverwride;
        public override Transform PointAnchor => clubCourtBehaviour.transform;
        public override GameObject TargetSchoolBadgePoint => clubCourtBehaviour.TargetSchoolBadgePoint;

        public InternalClubCourt(ClubBase club, ClubCourtBehaviour clubCourtBehaviour) : base(
            furnitureInstance:null, 
            new ClubCourtConfig()
            {
                ClubType = club.ClubType,
                ClubId = club.Id,
                FurnitureId = -1,
                TeamCount = clubCourtBehaviour.teamCount,
                AbilityTrainEffect = clubCourtBehaviour.abilityTrainEffect,
                ClubMemberCount = clubCourtBehaviour.clubMemberCount,
                StrategyTrainProficiencyFactor = clubCourtBehaviour.strategyTrainProficiencyFactor
            })
        {
            this.clubCourtBehaviour = clubCourtBehaviour;
        }

        public InternalClubCourt(ClubCourtBehaviour clubCourtBehaviour, FurnitureInstance furnitureInstance, ClubCourtConfig clubCourtConfig):base(furnitureInstance, clubCourtConfig)
        {
            this.clubCourtBehaviour = clubCourtBehaviour;
        }

        protected override void InitGame(IClubMiniGame.GameType train)
        {
            // Only Basketball and Music create a game. Any other type leaves Game set to the
            // field's current value, which is null before the first game and after ReleaseGame.
            switch (clubCourtBehaviour.clubType)
            {
                case ClubType.Basketball:
                    // The passed true includes inactive children when searching for the scene
                    // config.
                    clubMiniGameByEC = new BasketballClubMiniGame(Club, clubCourtBehaviour.GetComponentInChildren<BasketballGameSceneConfig>(true));
                    break;
                case ClubType.Music:
                    clubMiniGameByEC = new MusicClubMiniGame(Club, clubCourtBehaviour.GetComponentInChildren<MusicGameSceneConfig>(true));
                    break;
            }

            Game = clubMiniGameByEC;
        }

        protected override void ReleaseGame()
        {
            clubMiniGameByEC = null;
            Game = null;
        }

        private ClubMiniGameByEC clubMiniGameByEC;
    }
}
