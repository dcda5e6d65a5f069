/*
 * Runs a court for a custom club. It is either placed on a piece of furniture, or built without
 * furniture from another court's config for a match. Training creates an event-circle object under
 * the furniture and plays a CustomTrainClubMiniGame on it. The object is reused across trainings
 * until ReleaseGame destroys it. Matches use a CustomMatchClubMiniGame without it. The strategy
 * category is picked from the club's runtimes by the furniture's template id.
 */
using System.Linq;

using EventCircle;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.ClubNs.CustomNs
{
    /// <summary>
    /// 如果对应的club+furniture的策略分类在运行时部分存在，即根据club和furniture来筛选
    /// </summary>

    public class CustomClubCourt : ClubCourtBase
    {
        private EventCircleInstanceV2 eventCircleInstance;

        public override float PointScale => 1f;
        public override Vector3 PointOffset => Vector3.zero;
        public override Transform[] PositionsOverwrite => null;
        /// <summary>
        /// Without furniture this is null, so StartMatch and EndMatch leave the camera alone.
        /// </summary>
        public override Transform PointAnchor => furnitureInstance?.Furnitureinstance.transform;
        public override GameObject TargetSchoolBadgePoint => null;

        /// <summary>
        /// Only the config is taken from the given court. There is no furniture, and the court is
        /// marked as a match court.
        /// </summary>
        public CustomClubCourt(IClubCourt clubCourt) : base(null, clubCourt.Config)
        {
            IsMatch = true;
        }
        public CustomClubCourt(FurnitureInstance furnitureInstance, ClubCourtConfig clubCourtConfig) : base(furnitureInstance, clubCourtConfig)
        {

        }

        protected override void InitGame(IClubMiniGame.GameType gameType)
        {
            var customClub = Club as CustomClub;
            switch (gameType)
            {
                case IClubMiniGame.GameType.Train:
                    if (eventCircleInstance == null)
                    {
                        // Training needs furniture, because the event circle is parented to the
                        // furniture's transform with local placement.
                        eventCircleInstance = Object.Instantiate(customClub.CustomMiniGameConfig.TrainEventCircle, furnitureInstance.Furnitureinstance.transform, worldPositionStays: false);
                    }
                    Game = new CustomTrainClubMiniGame(Club, eventCircleInstance);
                    break;
                case IClubMiniGame.GameType.Match:
                    Game = new CustomMatchClubMiniGame(Club);
                    break;
            }
        }

        protected override void InitStrategyCategoryRuntime()
        {
            // With no furniture, only the base rule of using the club default when none is set
            // applies.
            if (furnitureInstance == null)
            {
                base.InitStrategyCategoryRuntime();
                return;
            }

            var customClub = Club as CustomClub;
            // Any existing runtime is replaced by the first custom runtime tied to this
            // furniture's template id. If none matches, the result is null and the base default
            // fills it.
            StrategyCategoryRuntime = customClub.StrategyCategoryRuntimes
            .OfType<CustomClubStrategyCategoryRuntime>().FirstOrDefault(t => t.DependFurnitureId == furnitureInstance.TempleteId);

            if(StrategyCategoryRuntime == null)
                base.InitStrategyCategoryRuntime();
        }

        protected override void ReleaseGame()
        {
            // Unity's bool check skips an event circle that was already destroyed.
            if (eventCircleInstance)
            {
                Object.Destroy(eventCircleInstance.gameObject);
                eventCircleInstance = null;
            }
            Game = null;
        }
    }
}
