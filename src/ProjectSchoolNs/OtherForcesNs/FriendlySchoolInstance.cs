/*
 * Runs the daily simulation for one rival school on the big map. At each day start,
 * OnDayStartUpdate raises development, and RefreshDataFromDevelopment derives money, stats and
 * level from it. That step also runs UpdateStudentSourceV2, which splits the daily budget across
 * the student sources the school holds stakes in and may join one new source. UpdateSchoolScore
 * then reads the investors list that step rebuilt, counts students and adds score. Dropping too
 * far below its peak student count destroys the school, after which FSDieReward gives its shop
 * stock and teachers to the player.
 */
using Helpers2;
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix.DispatchSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.InfluenceNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.SchoolScoreNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Random = UnityEngine.Random;

namespace ProjectSchoolNs.OtherForcesNs
{
    public class FriendlySchoolInstance
    {
        public FriendlySchool config;

        /// <summary>
        /// ĺ­ć ĄćŻĺŚĺŻčŚďźĺłĺđĺŻäťĽäťĺ°ĺžä¸çč§ĺŻĺ°
        /// </summary>
        public bool visable;
        public float development;

        public int GraduateCount;

        /// <summary>
        /// ĺŚçćşăăăăŠçżĺŚçćşăăăă§ă
        /// </summary>
        public int studentCount;
        /// <summary>
        /// ćĺ¤§ĺŚçćşăăăăŠçżĺŚçćşăăăă§ĺÇŤĺŠ
        /// </summary>
        public int MaxstudentCount;
        public Dictionary<StudentSourceConfigV2, Vector3Int> student;

        public SchoolUpgradeInfo SchoolUpgradeInfo;

        /// <summary>
        /// Level plus fractional progress, e.g. level 3 with progress 0.4 gives 3.4.
        /// </summary>
        public float smoothLv { get => schoolLv + LevelProgress; }
        public int schoolLv;

        public int MaxSchoolLv;

        public float money;

        /// <summary>
        /// ćĺžćł
        /// </summary>
        public float examScore;
        public float LevelProgress { get => SchoolUpgradeInfo.LevelProgress; }

        public SecondProperty secondProperty;

        /// <summary>
        /// Set once by SetSite; later calls keep the first site.
        /// </summary>
        public DispatchTarget site { get; private set; }

        /// <summary>
        /// Grows by config.dailyIncome on each UpdateStudentSourceV2 call and decides, against
        /// config.walletCapacity, whether a new source can be joined.
        /// </summary>
        public float stakeWallet;

        public bool recognized;
        public int Rank, Score;

        public bool isDestory;

        public FriendlyInfluenceChangeStatus InfluenceChangeStatus;

        public CurrencyPacket CurrencyPacket;
        public List<SecificCharacterAsset> teachers;
        public List<Furniture> furnitures;
        public List<ItemStack> items;

        /// <summary>
        /// Target number of funded student sources, read from the per-level curve over the school's
        /// total stake.
        /// </summary>
        public int neededSSCount;

        private void OnLevelChange(int i)
        {
        }

        public List<I_Effect> FSDieEffectRewardList;
        public Dictionary<GameItem, int> FSDieItemRewardList;
        
        public FriendlySchoolInstance(FriendlySchool config)
        {
            this.config = config;
            development = config.InitDevelopment;
            visable = config.DefaultVisible;
            Score = config.InitScore;
            student = new Dictionary<StudentSourceConfigV2, Vector3Int>();
            // If the dispatch module is absent, the null-conditional yields null and SetSite
            // returns at once. The source data then stays null, so UpdateStudentSourceV2 does
            // nothing until a site is set.
            SetSite(FrameworkNs.Module<DispatchModule>.Instance?.schoolDict.TryGet(config));
            RefreshShop();
        }

        /// <summary>
        /// Null until a site is set; holds one entry per big-map student source, keyed by its
        /// instance.
        /// </summary>
        private Dictionary<StudentSourceInstance, OtherSchoolStudentScourcesData> OtherSchoolStudentScourcesDatas;
        /// <summary>
        /// Per-source snapshot used to rank and weight investments; since it is a struct, edits
        /// have to be written back into the list as whole new values.
        /// </summary>
        public struct OtherSchoolStudentScourcesData
        {
            public StudentSourceInstance scources;
            public float distance;
            public float intersting;
            public float improperCareSub;
            public float focusFireFactor;
            public float localInterstingAdded;

            public float Investintersting
            {
                // Investment weight, e.g. intersting 10 with localInterstingAdded 0.2 and the
                // other factors at 0 gives 10 × 1.2 = 12.
                get { return intersting * (1f - improperCareSub + focusFireFactor + localInterstingAdded); }
            }

            public float joinIntersting
            {
                // Ranking score in which nearer sources score higher, e.g. intersting 10,
                // joinFactor 3 and distance 12 give 18.
                get { return intersting * FrameworkNs.Module<OtherForcesModule>.Instance.config.joinFactor - distance; }
            }
        }

        public void SetSite(DispatchTarget site)
        {
            // Only the first non-null site is accepted.
            if (this.site || !site)
                return;
            if (config)
            {
                FrameworkNs.Module<DispatchModule>.Instance.schoolDict[config] = site;
            }

            this.site = site;
            // Back-link so the site can reach this school.
            site.school = this;
            OtherSchoolStudentScourcesDatas = new Dictionary<StudentSourceInstance, OtherSchoolStudentScourcesData>();
            Vector3 schoolPos = FrameworkNs.Module<DispatchModule>.Instance.sitePositionDict[site];
            foreach (var VARIABLE in FrameworkNs.Module<StudentSourcesModule>.Instance.studentSourceInstanceDict)
            {
                // Only sources owned by a BigMapStudentSource get an entry, because their position
                // is read from the site position table.
                if (VARIABLE.Value.owner is BigMapStudentSource bms)
                {
                    Vector3 ssPos = FrameworkNs.Module<DispatchModule>.Instance.sitePositionDict[bms];
                    float distance = Vector3.Distance(schoolPos, ssPos);
                    OtherSchoolStudentScourcesData temp = new OtherSchoolStudentScourcesData
                    {
                        distance = distance,
                        intersting = (VARIABLE.Value.config.Interestingness * config.InterestingnessConfig).total,
                        scources = VARIABLE.Value
                    };
                    OtherSchoolStudentScourcesDatas.Add(VARIABLE.Value, temp);
                }
            }
        }

        public void OnDayStartUpdate()
        {
            // Skips day zero, schools without a site and destroyed schools.
            if (FrameworkNs.Module<TimeModule>.Instance.TotalDay <= 0 || !site)
                return;
            if (isDestory)
                return;
            // Difference between this school's studentCount and what GetStudentCount(-1) returns;
            // the curve maps it to a development gain, which is then scaled by competition
            // intensity.
            int innerSchoolCharacterCount = studentCount - FrameworkNs.Module<CharacterModule>.Instance.StudentSubModule.GetStudentCount(-1);
            development += config.DevelopmentCoefficientByCharacterCount.Evaluate(innerSchoolCharacterCount)
                * FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset.CompetitionIntensity;
            // Order matters: this rebuilds the investors list that UpdateSchoolScore reads next.
            RefreshDataFromDevelopment();
            UpdateSchoolScore();
        }

        private void UpdateSchoolScore()
        {
            float score = 0;
            // Recounted from scratch each day from the current stakes.
            this.studentCount = 0;
            for (int i = 0; i < investors.Count; i++)
            {
                var temp = investors[i];
                if (temp.scources != null)
                {
                    int junior = 0;
                    // A source's students are its total times the stake, rounded up, e.g. 40 ×
                    // 0.25 = 10; with studentCountMul 1.5 this school counts 15.
                    if (temp.scources.investors.TryGetValue(config.Id, out var stake))
                        junior = Mathf.CeilToInt(temp.scources.currentLevel.totalCount * stake.stake);

                    this.studentCount += (int)(junior * (config.studentCountMul));
                    // Multiplies by this source's own share of students.
                    score += FrameworkNs.Module<OtherForcesModule>.Instance.config.scoreByStudentScources.Evaluate(temp.scources.targetMajor.difficulty) * (int)(junior * (config.studentCountMul));
                }
            }

            MaxstudentCount = Mathf.Max(MaxstudentCount, studentCount);
            // Past FractionalThreshold, the day's score gain is scaled by slowDownSpeed.
            if (Score > config.FractionalThreshold)
                score *= config.slowDownSpeed;
            // The gap between Score and the cached score sets the pace. A gap of at least
            // speedCutLimit scales the gain by speedCutThreshold. A gap of at most speedUpLimit,
            // while Score is under the threshold, scales it by speedUpThreshold. Both results are
            // floored.
            int currentSpeed = Score - FrameworkNs.Module<SchoolScoreModule>.Instance.ScoreCache;
            if (currentSpeed >= config.speedCutLimit)
                score = Mathf.FloorToInt(score * config.speedCutThreshold);
            else if (currentSpeed <= config.speedUpLimit && Score <= config.FractionalThreshold)
                score = Mathf.FloorToInt(score * config.speedUpThreshold);
            
            Score += (int)(score * FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset
                .CompetitionIntensity);

            // Once the peak exceeds minSafeStudentCount, falling below the ratio of the peak
            // destroys the school, e.g. a peak of 100 and a ratio of 0.3 destroys it below 30
            // students.
            if (MaxstudentCount > config.minSafeStudentCount && studentCount < MaxstudentCount * config.otherSchoolDeadRatio)
            {
                DestorySchool();
            }
        }

        /// <summary>
        /// Strips this school's stake from every student source and marks it destroyed, which stops
        /// daily updates and enables FSDieReward. It then passes config to the site's SetForce and
        /// raises onEnemyDie.
        /// </summary>
        private void DestorySchool()
        {
            CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("其他学校废校"), FrameworkNs.Framework.I18nMgr.GetFormartText("某学校已经废校","由于经营不善，{0}已经废校",config.GetforceName), config.Icon, null, null, 5f, true);
            foreach (var VARIABLE in FrameworkNs.Module<StudentSourcesModule>.Instance.studentSourceInstanceDict
                         .Values)
            {
                VARIABLE.EnemyLoseAllStake(this);
            }
            isDestory = true;
            site.SetForce(config);
            FrameworkNs.Module<OtherForcesModule>.Instance.onEnemyDie?.Invoke(this);
        }
        public void RefreshShop()
        {
            // Schools without a config, or with an Id of zero or less, keep no shop stock.
            if (!config || config.Id <= 0)
            {
                return;
            }
            CurrencyPacket = config.InltCurrencyPacket;

            items = new List<ItemStack>();
            if (config.inltItems != null)
                foreach (var t in config.inltItems)
                {
                    items.Add(t);
                }

            // Only teachers the recruit module accepts as elite recruits are listed, so
            // FSDieReward only grants those.
            teachers = new List<SecificCharacterAsset>();
            if (config.inltTeachers != null)
                foreach (var t in config.inltTeachers)
                {
                    if (FrameworkNs.Module<CharacterModule>.Instance.teacherRecruitSubModule.CanRecruitElite(t.Id))
                    {
                        teachers.Add(t);
                    }
                }

            furnitures = new List<Furniture>();
            if (config.inltFurnitures != null)
                foreach (var furniture in config.inltFurnitures)
                {
                    furnitures.Add(furniture);
                }
        }

        /// <summary>
        /// Pays out a destroyed school's stock: all gold in CurrencyPacket, one or two random draws
        /// from furniture and items, and every listed teacher without recruitment.
        /// </summary>
        public void FSDieReward()
        {
            if (!isDestory)
                return;
            FSDieEffectRewardList = new List<I_Effect>();
            FSDieItemRewardList = new Dictionary<GameItem, int>();

            var goldReward = new ModifyCurrency();
            goldReward.type = CurrencyType.Gold;
            goldReward.value = CurrencyPacket.Gold;
            goldReward.Invoke();
            FSDieEffectRewardList.Add(goldReward);

            var rewardPool = new List<object>();
            rewardPool.AddRange(furnitures);
            rewardPool.AddRange(items.Select(t => (object)t).ToList());
            // Unity's integer Random.Range excludes the upper bound, so rewardCount is 1 or 2.
            for (int rewardCount = Random.Range(1, 3), i = 0; i < rewardCount; i++)
            {
                var reward = rewardPool.Random();
                if (reward is ItemStack stack)
                {
                    // GetOrUnlockItem is called once per unit in the stack.
                    for (int j = 0; j < stack.Count; j++)
                    {
                        FrameworkNs.Module<GameItemModule>.Instance.GetOrUnlockItem(stack.GameItem);
                    }
                    FSDieItemRewardList.Add(stack.GameItem, stack.Count);
                }
                else if (reward is Furniture furniture)
                {
                    var unlockFurnitureEvent = new UnlockFurnitureEvent();
                    unlockFurnitureEvent.furniture = furniture;
                    unlockFurnitureEvent.Invoke();
                    FSDieEffectRewardList.Add(unlockFurnitureEvent);
                }
                // Removing the drawn entry keeps the second draw from repeating the first.
                rewardPool.Remove(reward);
            }

            foreach (var teacher in teachers)
            {
                var addTeacher = new AddTeacherFromSecificCharacter();
                addTeacher.teacherAsset = teacher;
                addTeacher.isRecruit = false;
                addTeacher.Invoke();
                FSDieEffectRewardList.Add(addTeacher);
            }

            // The reward panel opens only when both an effect reward and an item reward were
            // recorded.
            if (FSDieEffectRewardList != null && FSDieEffectRewardList.Count > 0 && FSDieItemRewardList != null && FSDieItemRewardList.Count > 0)
            {
                Zennerix.ObjectTable.GetUIDataInstanceComponment<CommonRewardPanel>("", UILayer.TopUI, null).SetData(this);
            }
        }

        /// <summary>
        /// Both lists are rebuilt on every UpdateStudentSourceV2 call; investors is left sorted by
        /// joinIntersting for UpdateSchoolScore.
        /// </summary>
        private List<OtherSchoolStudentScourcesData> InvestorableList = new List<OtherSchoolStudentScourcesData>();
        private List<OtherSchoolStudentScourcesData> investors = new List<OtherSchoolStudentScourcesData>();

        #region ćľćŻćŽéčżçş§čŁé´

        public void UpdateStudentSourceV2()
        {
            if (OtherSchoolStudentScourcesDatas == null)
            {
                return;
            }

            // Daily spend is capped both by the wallet and by config.dailyInvestment.
            stakeWallet += config.dailyIncome;
            float investment = Mathf.Min(stakeWallet, config.dailyInvestment);
            InvestorableList.Clear();

            investors.Clear();
            float investintersting = 0;

            // Splits sources into those this school already has a stake in (summing those stakes)
            // and those it could still join.
            foreach (var VARIABLE in OtherSchoolStudentScourcesDatas)
            {
                if (VARIABLE.Key.investors.ContainsKey(config.Id))
                {
                    investors.Add(VARIABLE.Value);
                    investintersting += VARIABLE.Key.investors[config.Id].stake;
                }
                else
                {
                    InvestorableList.Add(VARIABLE.Value);
                }
            }
            
            this.neededSSCount = Mathf.CeilToInt(FrameworkNs.Module<OtherForcesModule>.Instance.config.JoinByTotalInvestorStake[this.config.level].Evaluate(investintersting));

            // Best-ranked sources come first, so a source's index decides whether it falls within
            // neededSSCount.
            investors.Sort((a, b) => b.joinIntersting.CompareTo(a.joinIntersting));
            float Investmentintersting = 0;
            for (int i = 0; i < investors.Count; i++)
            {
                var VARIABLE = investors[i];

                // These rewritten entries go into investors, and the weights below are read from
                // investors, so the changes feed the share.
                if(site.zone?.studentSource && VARIABLE.scources == site.zone.studentSource.source)
                    investors[i] = new OtherSchoolStudentScourcesData()
                    {
                        scources = investors[i].scources, distance = investors[i].distance,
                        intersting = investors[i].intersting, focusFireFactor = investors[i].focusFireFactor,
                        improperCareSub = investors[i].improperCareSub,
                        localInterstingAdded = config.localInterstingAdded,
                    };
                // Sources ranked past neededSSCount get improperCareSub = −improperCareFactor,
                // e.g. a factor of 0.5 turns the weight multiplier 1 − (−0.5) into 1.5.
                if (i > neededSSCount)
                {
                    investors[i] = new OtherSchoolStudentScourcesData()
                    {
                        scources = investors[i].scources, distance = investors[i].distance,
                        intersting = investors[i].intersting, focusFireFactor = investors[i].focusFireFactor,
                        improperCareSub = -config.improperCareFactor,localInterstingAdded = investors[i].localInterstingAdded
                    };
                }

                // The total includes every investor, even those that get nothing below.
                Investmentintersting += investors[i].Investintersting;
            }


            // Each source at an index up to neededSSCount with a nonzero weight gets its weight's
            // share of the budget. For example, weights 6, 3 and 1 (total 10) with a budget of 100
            // and neededSSCount 1 give 60 and 30, and the third source gets nothing.
            for (int i = 0; i < investors.Count; i++)
            {
                var VARIABLE = investors[i];
                if (VARIABLE.Investintersting != 0f &&
                    Investmentintersting != 0 && i <= neededSSCount
                   )
                {
                    var data = VARIABLE;
                    var share = (data.Investintersting) / (Investmentintersting);
                    VARIABLE.scources.EnemyInvest(this, share * investment);
                }
            }
            
            // Recomputed with truncation instead of rounding up, e.g. a curve value of 2.4 gave 3
            // above and gives 2 here; the field keeps this value.
            neededSSCount = (int)FrameworkNs.Module<OtherForcesModule>.Instance.config.JoinByTotalInvestorStake[this.config.level].Evaluate(investintersting);
            
            if (investors.Count < neededSSCount)
            {
                InvestorableList.Sort((a, b) => b.joinIntersting.CompareTo(a.joinIntersting));
                // At most one new source is joined per call: the top-ranked candidate, and only
                // when the wallet exceeds walletCapacity by at least the initial investment stake.
                if (InvestorableList.Count > 0 && stakeWallet - config.walletCapacity >=
                    StudentSourceGlobalConfig.instance.enemyInitialInvestmentStake)
                {
                    InvestorableList[0].scources.EnemyJoin(this, true);
                }
            }
        }

        #endregion


        #region ćľĺžçľéçşş§čŁä¸ビ

        /// <summary>
        /// Derives money, stats, level and exam data from development, then updates investments. An
        /// exception there is logged, so OnDayStartUpdate still goes on to update the score.
        /// </summary>
        public void RefreshDataFromDevelopment()
        {
            money = config.moneyCurve.Evaluate(development);
            secondProperty = config.分布 * development;
            RefreshLvData();
            RefreshExamData();
            try
            {
                UpdateStudentSourceV2();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        private void RefreshExamData()
        {
        }

        public void ExamCompleted()
        {
            RefreshExamData();
            // Adds at least 10 graduates per exam: examScore 7.5 adds 10, and 23.8 adds 23.
            GraduateCount += (int) Mathf.Max(examScore, 10f);
        }

        public void RefreshLvData(bool triggerLevelUp = true)
        {
            // Level is recalculated from the current Score on every call.
            SchoolUpgradeInfo = Zennerix.ResourcesLoader.schoolLoopConfig.CalLvData(Score);

            if ((float) schoolLv != SchoolUpgradeInfo.Level)
            {
                schoolLv = SchoolUpgradeInfo.Level;

                // On a level change, every influence entry with this reason string gets the new
                // level's influenceAddPerLevel.
                foreach (var instance in FrameworkNs.Module<InfluenceModule>.Instance.InfluenceAddedList
                             .Where(_ => _.reason == "学园等级加成")
                        )
                    instance.point = FrameworkNs.Module<SchoolModule>.Instance.SchoolLoopConfig
                        .lvTable[this.schoolLv]
                        .influenceAddPerLevel;

                if(triggerLevelUp)
                OnLevelChange(schoolLv);
            }

            // Keeps the highest level reached, even if Score later drops.
            if (MaxSchoolLv < this.schoolLv)
            {
                this.MaxSchoolLv = this.schoolLv;
            }
        }

        #endregion

        public void TryRecognize()
        {
            // The event and the visibility change happen only on the first call.
            if (recognized)
                return;
            recognized = true;
            FrameworkNs.Module<OtherForcesModule>.Instance.onRecognizeEnemy?.Invoke(this);
            FrameworkNs.Module<OtherForcesModule>.Instance.SetFriendlyVisible(this.config.Id, true);
        }
    }
}
