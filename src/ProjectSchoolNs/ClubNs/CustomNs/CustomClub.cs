/*
 * Runs a club whose matches, job titles and rival schools come from mod data. On init it loads its
 * mini-game config from the config manager. It starts each match through CustomClubMatch and names
 * both job slots after the club's organization. It fills each match spot with rivals from the
 * enemy-school entries whose spot level matches. CustomClubStrategyCategoryRuntime wraps one
 * strategy category entry from the mod data and acts as both the category and its only strategy.
 * Its name and icons come from the furniture the entry depends on, and its jobs are built lazily
 * on first access.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;

namespace ProjectSchoolNs.ClubNs.CustomNs
{
    /// <summary>
    /// 自定义社团
    /// </summary>
    public class CustomClub : ClubBase
    {
        /// <summary>
        /// Must be set before InitDefaultMatchSchools runs, because that method walks its Club
        /// enemy-school list with no null check.
        /// </summary>
        public ClubCompositionModData ClubCompositionModData { get; set; }

        private CustomMiniGameConfig customMiniGameConfig;

        public ClubModAsset ClubModAsset { get; set; }

        public CustomMiniGameConfig CustomMiniGameConfig => customMiniGameConfig;

        /// <summary>
        /// Returns the same object as CustomMiniGameConfig, typed as the base config; both are null
        /// until OnInit has run.
        /// </summary>
        public override ClubMiniGameConfig MiniGameConfig => customMiniGameConfig;

        protected override void OnInit()
        {
            base.OnInit();
            // Runs after base.OnInit, so any base setup is already done when the config is
            // fetched.
            customMiniGameConfig = Framework.ConfigMgr.GetConfig<CustomMiniGameConfig>();
        }

        protected override void OnStartMatch(MatchSpot spot, bool showGame, ClubMatchSchool rival)
        {
            // The rival must be assigned before Start, because the match reads it when the battle
            // is triggered.
            IClubMatch match = new CustomClubMatch(this, spot, showGame);
            match.Rival = rival;
            match.Start();
        }

        protected override bool NeedCreateDefaultMatchSpots(ClubDataPO clubDataPO)
        {
            // Always true, so this club always gets default match spots, whatever the saved club
            // data holds.
            return true;
        }

        public override void InitJobSlot()
        {
            base.InitJobSlot();
            var presidentText = Framework.I18nMgr.GetText("社长");
            var memberText = Framework.I18nMgr.GetText("成员");
            // Each title is the organization name followed directly by the localized title, with
            // no separator; an organization named "Art" gives "Art" + presidentText.
            string orgText = clubWidget.organization.organizationNameI18n.GetText();
            clubWidget.captainJobSlot.JobSlotNameI18n
                = new I18nText(orgText + presidentText);
            clubWidget.memberJobslot.JobSlotNameI18n
                = new I18nText(orgText + memberText);
        }

        protected override void InitDefaultMatchSchools(MatchSpot spot)
        {
            // Existing schools are cleared first, so calling this again rebuilds the list instead
            // of appending duplicates.
            spot.schools.Clear();
            foreach (ClubModData.ClubEnemySchoolProxy clubEnemySchoolProxy in ClubCompositionModData.Club.ClubEnemySchoolProxies)
            {
                // Only enemy entries whose Spot equals this spot's Level are added; a spot with no
                // matching entry ends up with no schools.
                if (clubEnemySchoolProxy.Spot == spot.Level)
                {
                    var school = new ClubMatchSchool(clubEnemySchoolProxy.Power, clubEnemySchoolProxy.Id);
                    spot.AddSchool(school);
                }
            }
            // Sorted once, after every matching school has been added.
            spot.Sort();
        }
    }

    /// <summary>
    /// 自定义社团的阵法运行时
    /// </summary>
    public class CustomClubStrategyCategoryRuntime : IClubStrategyCategoryRuntime, IClubStrategyRuntime
    {
        private readonly ClubBase club;
        private readonly ClubModData.ClubStrategyCategoryProxy strategyCategoryProxy;
        private readonly StrategyPosition[] positions;
        /// <summary>
        /// Starts null and is filled on the first read of Jobs, then cached for later reads.
        /// </summary>
        private (MemberJobDefinition, int)[] jobs;

        public long DependFurnitureId => strategyCategoryProxy.DependFurnitureId;

        public CustomClubStrategyCategoryRuntime(
            ClubBase club,
            ClubModData.ClubStrategyCategoryProxy strategyCategoryProxy)
        {
            this.club = club;
            this.strategyCategoryProxy = strategyCategoryProxy;
            // Stores the array reference the proxy returns at construction, and Positions hands
            // out that same reference.
            this.positions = strategyCategoryProxy.Positions;
        }

        public long Id => strategyCategoryProxy.Id;
        public string Name
        {
            get
            {
                // Returns null when the dependent furniture id has no entry in the furniture
                // table; Icon and PreviewIcon behave the same way.
                if (!Singleton<WorldNs.FurnitureNs.FurnitureAssetTable>.Instance.TryGet(
                    strategyCategoryProxy.DependFurnitureId, out var furniture))
                {
                    return null;
                }
                return furniture.GetFurnitureName();
            }
        }
        public UnityEngine.Sprite Icon
        {
            get
            {
                if (!Singleton<WorldNs.FurnitureNs.FurnitureAssetTable>.Instance.TryGet(
                    strategyCategoryProxy.DependFurnitureId, out var furniture))
                {
                    return null;
                }
                return furniture.icon;
            }
        }
        public UnityEngine.Sprite PreviewIcon
        {
            get
            {
                if (!Singleton<WorldNs.FurnitureNs.FurnitureAssetTable>.Instance.TryGet(
                    strategyCategoryProxy.DependFurnitureId, out var furniture))
                {
                    return null;
                }
                // PreviewIcon returns the same furniture icon as Icon.
                return furniture.icon;
            }
        }
        /// <summary>
        /// There is no unlock level, and BetterThanId is -1, the value also used when a music
        /// category has no BetterThan.
        /// </summary>
        public int UnlockLevel => 0;
        public StrategyPosition[] Positions => positions;
        /// <summary>
        /// The object is its own category, and StrategyRuntimes yields only this one object, so
        /// each custom category holds exactly one strategy.
        /// </summary>
        public IClubStrategyCategoryRuntime Category => this;
        /// <summary>
        /// Builds the jobs from this object's positions on first access; later calls return the
        /// cached array.
        /// </summary>
        public (MemberJobDefinition, int)[] Jobs => jobs ?? (jobs = IClubStrategyRuntime.CreateJobs(club, this));
        public ClubBase Club => club;
        public long BetterThanId => -1L;
        public IEnumerable<IClubStrategyRuntime> StrategyRuntimes { get { yield return this; } }
        public float Proficiency { get; set; }
    }
}
