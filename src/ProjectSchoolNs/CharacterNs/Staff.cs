/*
 * Models a hired staff member as a set of ability values plus a collection of certificates, and
 * turns both into wages and satisfaction effects. Salary and commission are derived from the
 * ability values and from the salary additions of unlocked certificates. A salary adjustment level
 * then scales the salary and drives a satisfaction modifier and a preview status on the character
 * entity. Certificates move from Cultivable to Unlock through progress or a direct unlock.
 * Unlocking registers a shared additive modifier on the listed abilities, and OnSetup and
 * OnShutdown register and unregister those modifiers as a pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.ScheduleNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using CertificateData = Zennerix.School.CertificateSystem.CertificateData;
using JobSlot = Zennerix.OrganizationSystem.JobSlot;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.CharacterNs
{
    public abstract class Staff : CharacterProfession, I_FinancialUser
    {
        /// <summary>
        /// Set only by GenInitialSalary as 4 × CalculateRawCommission × factor; the int cast drops
        /// the fraction, so 4 × 37 × 0.9 = 133.2 becomes 133.
        /// </summary>
        public int Commission;

        /// <summary>
        ///     期望工资，会计入财政开支
        /// </summary>
        public int RawexpectSalary;

        /// <summary>
        ///     实际薪水，会计入财政开支
        /// </summary>
        public int RawSalary;

        /// <summary>
        /// Fired only by SetSalaryLevel after an actual level change; LoadSalaryLevel and
        /// GenInitialSalary do not raise it.
        /// </summary>
        public System.Action onsalaryChanged;

        public abstract StaffRaceConfig staffRace { get; }

        public override ScheduleInstance BaseSchedule =>
            Module<CharacterModule>.Instance.StaffSubModule.StaffScheduleBase;

        public int rank => staffRace.Rank;

        /// <summary>
        /// Starts at 1, so expectSalary and Salary equal the floored raw values until modifiers
        /// change the multiplier.
        /// </summary>
        public Property<float> salaryMul { get; } = new()
        {
            RawValue = 1f
        };

        /// <summary>
        /// Stays -1 until SetSalaryLevel first changes the level; after that it holds the
        /// TimeModule TotalDay of the last change.
        /// </summary>
        public int LastSetSalaryDate = -1;
        public float LastUpdateJobCertificate;


        /// <summary>
        ///     能力字典
        /// </summary>
        public readonly Dictionary<StaffAbilityType, Property<float>> abilityDict = new();

        /// <summary>
        /// Also stored in abilityDict by the constructor, so it counts toward salary and commission
        /// like any other ability.
        /// </summary>
        public Property<float> CultivatingAbility { get; } = new();

        public abstract StaffRecruitSubModuleBase recruitSubModule { get; }
        public abstract Sprite typeBG { get; }
        public readonly Property<float> cultivationFeeFactor = new Property<float>() { RawValue = 1f };

        public abstract StaffAbilityType defaultAbilityType { get; }

        /// <summary>
        /// Keyed by certificate id; an entry is either still being cultivated or unlocked, and only
        /// unlocked entries grant effects or salary.
        /// </summary>
        protected readonly Dictionary<long, CertificateItem> certificates = new();

        /// <summary>
        /// One modifier per certificate id, kept so the same instance that was registered can be
        /// unregistered at shutdown.
        /// </summary>
        private readonly Dictionary<long, IPropertyModifier<float>> certificateModifiers = new();

        protected Staff()
        {
            // Lookups by StaffAbilityType.CultivatingAbility return the same Property as the
            // CultivatingAbility accessor.
            abilityDict[StaffAbilityType.CultivatingAbility] = CultivatingAbility;
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            // Pruning first means modifiers are registered only for certificates that no other
            // unlocked certificate covers.
            RemoveInferiorCertificates();
            SetupCertificateEffects();
        }

        protected override void OnShutdown()
        {
            // Unregisters certificate modifiers before the base shutdown, the reverse of the order
            // in OnSetup.
            ShutdownCertificateEffects();
            base.OnShutdown();
        }

        protected override void OnJobSlotChanged(JobSlot oldJobSlot, JobSlot jobSlot)
        {
            base.OnJobSlotChanged(oldJobSlot, jobSlot);
            // Losing the job slot entirely (null) resets the entity's suit to 0 when an entity
            // exists.
            if (jobSlot == null)
            {
                if (characterEntity != null)
                {
                    characterEntity.CharacterInfo.SetSuit(0);
                }
            }
        }

        //调用时机应在 GenInitialSalary 之后
        /// <summary>
        ///     【带倍率】期望工资，会计入财政开支
        /// </summary>
        public int expectSalary => Mathf.FloorToInt(RawexpectSalary * salaryMul.Value);
        /// <summary>
        ///     【带倍率】实际薪水，会计入财政开支
        /// </summary>
        public int Salary => GetSalary(SalaryChangeLevel);
        /// <summary>
        /// Each step adds 10% to the salary: level -2 gives a factor of 0.8 and level 3 gives 1.3.
        /// </summary>
        public int SalaryChangeLevel { get; private set; }

        public int GetSalary(int salaryChangeLevel)
        {
            // Example: RawSalary 100, salaryMul 1, level 2, and the global, reward and config
            // factors all 1 give floor(100 × 1.2) = 120; level -10 yields 0 and lower levels go
            // negative.
            return Mathf.FloorToInt(RawSalary * salaryMul.Value * (1 + salaryChangeLevel * 0.1f) *
                                    Module<CharacterModule>.Instance.StaffSubModule.globalSalaryFactor.Value *
                                    Module<GameLoopSpeedModule>.Instance.RewardFactor *
                                    Module<GameLoopSpeedModule>.Instance.Config.TeacherSalaryMul.GetConfig());
        }

        public void SetSalaryLevel(int value)
        {
            if (this is President) return; // 校长不处理
            // Re-setting the same level does nothing, so the date, satisfaction and callback are
            // untouched.
            if (value == SalaryChangeLevel) return;
            LastSetSalaryDate = Module<TimeModule>.Instance.TotalDay;
            SalaryChangeLevel = value;
            RefreshSalarySatisfaction();
            onsalaryChanged?.Invoke();
        }

        public void LoadSalaryLevel(int value)
        {
            // Assigns the level without recording a date, refreshing satisfaction or raising
            // onsalaryChanged.
            SalaryChangeLevel = value;
        }

        public void RefreshSalarySatisfaction()
        {
            if (this is President) return; // 校长不处理
            // At level 0 the modifier is removed rather than set; other levels use (level + 5.5) ×
            // 0.1, so 1 gives 0.65, -2 gives 0.35 and 3 gives 0.85.
            if (SalaryChangeLevel != 0)
            {
                characterEntity.SetSatisfactionMdify(config.SalaryModifyer, (SalaryChangeLevel + 5.5f) * 0.1f);
            }
            else
            {
                characterEntity.RemoveSatisfactionModifyer(config.SalaryModifyer);
            }
        }

        public void PreviewSetSalaryLevel(int value)
        {
            if (this is President) return; // 校长不处理

            // Reads one of five ModifySalaryState entries; an entry with an empty Key counts as no
            // status, and the entity is updated only when the status differs.
            var state = config.ModifySalaryState[GetSalarySpecialStatusIndex(value)];
            if (state != null && string.IsNullOrEmpty(state.Key))
            {
                state = null;
            }
            if (characterEntity.SpecialStatus != state)
                characterEntity.SetSpecialStatus(state);
        }

        private static int GetSalarySpecialStatusIndex(int level)
        {
            // For integer levels: -3 and below → 0, -2 and -1 → 1, 0 → 2, 1 → 3, 2 and above → 4.
            if (level < -2) return 0;
            if (level < 0) return 1;
            if (level < 1) return 2;
            if (level < 2) return 3;
            return 4;
        }

        public void GenInitialSalary(float factor = 1, bool triggerChanged = true)
        {
            // Salary is read before RawSalary is overwritten so the change notification receives
            // the old and new values; expected and actual raw salary are both reset to the same
            // figure.
            var oldSalary = Salary;
            var rawSalary = CalculateRawSalary();
            RawSalary = rawSalary;
            RawexpectSalary = rawSalary;
            var calculateRawCommission = CalculateRawCommission();
            Commission = (int)(4 * calculateRawCommission * factor);

            if (triggerChanged)
                Module<CharacterModule>.Instance.StaffSubModule.SalaryLevelChangedApply(characterEntity, oldSalary,
                    Salary);
        }

        private int CalculateCertificatePrice()
        {
            var price = 0;
            foreach (var (certificationId, item) in Certificates)
            {
                // Cultivable certificates add nothing, and an id without certificate data
                // contributes nothing.
                if (item.State != CertificateState.Unlock) continue;
                if (Module<ProjectSchoolNs.CertificateNs.CultivationModule>.Instance
                    .TryGetCertificateData(certificationId, out var certificateStaticData))
                {
                    price += certificateStaticData.salaryAddition;
                }
            }

            return price;
        }

        public int CalculateRawSalary()
        {
            // The pooled list is returned when the using scope ends at method exit.
            using var scope = CollectionPool.GetCollectionScope<List<float>>();
            foreach (var value in abilityDict.Values)
            {
                scope.Collection.Add(value.Value);
            }

            // Uses Property.Value, so certificate modifiers raise the salary; abilities 16, 9 and
            // 0 sum to 25, sqrt gives 5, and × a salaryFactor of 20 gives 100 before certificate
            // additions.
            return Mathf.RoundToInt(Mathf.Sqrt(scope.Collection.Sum()) * recruitSubModule.recruitConfig.salaryFactor) +
                   CalculateCertificatePrice();
        }

        public int CalculateRawCommission()
        {
            using var scope = CollectionPool.GetCollectionScope<List<float>>();
            foreach (var value in abilityDict.Values)
            {
                scope.Collection.Add(value.Value);
            }

            // Scaled by commissionSalaryFactor instead of salaryFactor, and gets the same
            // certificate addition as the salary.
            return Mathf.RoundToInt(GameMathTools.DotProducts(scope.Collection) * recruitSubModule.recruitConfig.commissionSalaryFactor) +
                   CalculateCertificatePrice();
        }

        public IEnumerable<KeyValuePair<StaffAbilityType, Property<float>>> GetAbilitysInOrder()
        {
            // Abilities at 0 or below are dropped; for OtherStaff the main ability sorts at
            // TeachingAbility's position in enum order, and OrderBy keeps the original order among
            // equal keys.
            return abilityDict.Where(pair => pair.Value.Value > 0).OrderBy(pair =>
            {
                if (this is OtherStaff otherStaff && otherStaff.mainAbilityType == pair.Key)
                    return StaffAbilityType.TeachingAbility;
                return pair.Key;
            });
        }

        public int GetCultivationFee(float totalTime)
        {
            // The time term has a floor of 500 before the factor: totalTime 100 → max(200, 500) =
            // 500, and 400 → 800, × 1.5 = 1200; the int cast truncates.
            return (int)(Mathf.FloorToInt(Mathf.Max(totalTime * 2, 500)) * cultivationFeeFactor.Value);
        }

        public event Action OnAbilityChanged;

        /// <summary>
        ///     角色是否处于培养能力预警中
        /// </summary>
        public bool IsCultivationWarning(StaffAbilityType type)
        {
            // True once the value of the given type reaches the effective cultivating ability
            // computed below.
            return GetAbilityValueFromType(type) >= GetEffecitiveCultivationAbility(type);
        }

        /// <summary>
        ///     实际生效的有效能力
        /// </summary>
        public float GetEffecitiveCultivationAbility(StaffAbilityType type)
        {
            var effectiveAbility = GetAbilityValueFromType(StaffAbilityType.CultivatingAbility);
            // Non-recommended types get half the cultivating ability: 60 becomes 30.
            if (!IsCultivationRecommended(type))
            {
                effectiveAbility /= 2;
            }

            return effectiveAbility;
        }

        public abstract bool IsCultivationRecommended(StaffAbilityType type);

        public override bool TryGetAbility(StaffAbilityType type, out Property<float> ability)
        {
            return abilityDict.TryGetValue(type, out ability);
        }

        public Property<float> GetOrCreateAbility(StaffAbilityType type)
        {
            if (abilityDict.TryGetValue(type, out var ability))
                return ability;
            // A missing ability is created and stored, so later modifiers and additions attach to
            // that same Property.
            abilityDict[type] = ability = new Property<float>();
            return ability;
        }

        public void AddAbilityValueFromType(StaffAbilityType type, float value)
        {
            // Changes RawValue, so registered certificate modifiers remain on top; listeners and
            // the main job slot's capability check follow.
            GetOrCreateAbility(type).RawValue += value;
            OnAbilityChanged?.Invoke();
            if (TryGetJobSlot(JobNumber.Main, out var jobSlot))
            {
                jobSlot.CheckAbilityCapable();
            }
        }

        public void ModifyStaffAbility(float value, StaffAbilityType type)
        {
            var originalValue = GetAbilityValueFromType(type);
            AddAbilityValueFromType(type, value);
            // The icon appears only when the reported change is positive, and it shows that count
            // above the character.
            var changed = GameMathTools.IntegerPartChange(originalValue, originalValue + value);
            if (changed > 0)
            {
                SceneIconElementGroup.CreateIconCount(type.ToString(), changed,
                    new Vector3Agent(characterEntity.Position + Vector3.up), null, null, default);
            }
        }

        public Dictionary<long, CertificateItem> Certificates => certificates;


        /// <summary>
        ///     移除没有用的证书
        /// </summary>
        public void RemoveInferiorCertificates()
        {
            // Keys are copied because entries are removed from certificates inside the loop.
            using var scope = CollectionPool.GetCollectionScope<List<long>>();
            scope.Collection.AddRange(certificates.Keys);
            foreach (var certificationId in scope.Collection)
            {
                var coveredByOther = false;
                foreach (var (key, value) in certificates)
                {
                    // Only unlocked certificates can cover another, and a certificate never covers
                    // itself; a covered entry is removed whatever its state.
                    if (value.State != CertificateState.Unlock) continue;
                    if (certificationId == key) continue;
                    if (Module<CultivationModule>.Instance.HasCertificateFunction(key, certificationId))
                    {
                        coveredByOther = true;
                        break;
                    }
                }

                if (coveredByOther)
                {
                    certificates.Remove(certificationId);
                }
            }
        }

        private bool HasCertificate(long id)
        {
            return certificates.TryGetValue(id, out var item) && item.State == CertificateState.Unlock;
        }

        private bool HasCertificates(long[] ids)
        {
            // A null list means no requirement, and an empty array is also true through All.
            if (ids == null) return true;
            return ids.All(id => HasCertificate(id));
        }

        public bool HasCertificateFunction(long certificateID)
        {
            // True if any unlocked certificate provides the function per CultivationModule,
            // including the certificate with that id itself.
            foreach (var certificateItem in certificates.Values)
            {
                if (certificateItem.State != CertificateState.Unlock) continue;
                if (Module<CultivationModule>.Instance.HasCertificateFunction(certificateItem.CertificateId,
                        certificateID))
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasCertificateFunctions(long[] ids)
        {
            if (ids == null) return true;
            return ids.All(id => HasCertificateFunction(id));
        }

        public void UnlockCertificateAndRefresh([CertificateSelector] long certificationId, bool removePoint = true)
        {
            UnlockCertificate(certificationId);
            if (!certificates.TryGetValue(certificationId, out var item)) return;
            Module<CultivationModule>.Instance.OnStuffCompleteCertification?.Invoke(this, item);
        }

        public void UnlockAllCertificate()
        {
            // Keys are copied because UnlockCertificate writes entries back into the dictionary
            // during the loop.
            foreach (var id in certificates.Keys.ToArray())
            {
                UnlockCertificate(id);
            }
        }

        public void UnlockCertificate(long certificationId, bool notifyChanged = true)
        {
            // A missing id is first added as Cultivable with an unlock notification, then promoted
            // below.
            if (!certificates.TryGetValue(certificationId, out var item))
            {
                item = new CertificateItem
                {
                    CertificateId = certificationId,
                    State = CertificateState.Cultivable
                };
                certificates[certificationId] = item;
                Module<CultivationModule>.Instance.OnStuffUnlockCertification?.Invoke(this, item);
            }

            CertificateData staticInfo = null;
            if (Module<CultivationModule>.Instance != null)
            {
                // An id with no certificate data returns here, leaving the new entry Cultivable.
                if (!Module<CultivationModule>.Instance.TryGetCertificateData(certificationId, out staticInfo))
                {
                    return;
                }
            }

            // Already unlocked entries return early, so no modifier is registered a second time.
            if (item.State == CertificateState.Unlock) return;
            // Progress is set to the full capacity on unlock.
            item.Value = staticInfo.Capacity;
            item.State = CertificateState.Unlock;
            item.obtainTime = new GameTimePoint(Module<TimeModule>.Instance.GameDateTime);
            // Writing the item back keeps the stored entry current whether CertificateItem is a
            // class or a struct.
            certificates[certificationId] = item;
            if (notifyChanged)
                Module<CultivationModule>.Instance.OnStuffCompleteCertification?.Invoke(this, item);
            SetupCertificateEffect(item.CertificateId);
        }

        public void ModifyCertificateValue([CertificateSelector] long certificateId, float value, CertificateSourceType sourceType)
        {
            // Ids without certificate data are ignored entirely.
            if (!Module<ProjectSchoolNs.CertificateNs.CultivationModule>.Instance.TryGetCertificateData(certificateId, out var staticInfo)) return;

            if (!certificates.TryGetValue(certificateId, out var item))
            {
                // No progress is tracked for a certificate whose function an unlocked certificate
                // already provides.
                if (HasCertificateFunction(certificateId)) return;
                
                // 科研证书不对称型，经费证书应该标为科研证书来源
                if (staticInfo.certificateType == CertificateType.research)
                    sourceType = CertificateSourceType.Research;

                item = new CertificateItem
                {
                    CertificateId = certificateId,
                    State = CertificateState.Cultivable,
                    SourceType = sourceType
                };
                certificates[certificateId] = item;
                Module<ProjectSchoolNs.CertificateNs.CultivationModule>.Instance.OnStuffUnlockCertification?.Invoke(this, item);
            }

            // Unlocked certificates take no further progress.
            if (item.State == CertificateState.Unlock) return;
            var oldValue = item.Value;
            item.Value += value;
            certificates[certificateId] = item;
            Module<ProjectSchoolNs.CertificateNs.CultivationModule>.Instance.OnStuffModifyCertification?.Invoke(this, item);

            // Unlocks only when crossing capacity: capacity 100, old 90, +15 gives 105 and
            // unlocks, after which UnlockCertificate sets Value to 100.
            if (oldValue < staticInfo.Capacity && item.Value >= staticInfo.Capacity)
            {
                UnlockCertificate(item.CertificateId);
                CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("取得证书", "取得证书"), 
                    characterEntity.Name + FrameworkNs.Framework.I18nMgr.GetFormartText("取得证书:内容", "取得证书：{0}", staticInfo.GetCertificateName()), 
                    SpriteTable.GetSprite("Message_ExclamationMark"));
            }
        }

        private void SetupCertificateEffects()
        {
            foreach (var (_, item) in certificates)
            {
                if (item.State == CertificateState.Unlock)
                {
                    SetupCertificateEffect(item.CertificateId);
                }
            }
        }

        private void SetupCertificateEffect(long certificateId)
        {
            if (!Module<CultivationModule>.Instance.TryGetCertificateData(certificateId, out var certificateData)) return;
            // The modifier is created once per id with TeacherAbilityCertificateAblity and reused
            // on later calls.
            if (!certificateModifiers.TryGetValue(certificateId, out var modifier))
            {
                certificateModifiers[certificateId] =
                    modifier = new PlusFloatPropertyModifier(certificateData.TeacherAbilityCertificateAblity);
            }

            // The same modifier instance goes to every listed ability type, creating missing
            // abilities.
            foreach (var type in certificateData.teacherAbilityType)
            {
                GetOrCreateAbility(type).RegisterModifier(modifier);
            }

            // Rechecks the main job slot's capability, since abilities just increased.
            if (TryGetJobSlot(JobNumber.Main, out var jobSlot))
            {
                jobSlot.CheckAbilityCapable();
            }
        }

        private void ShutdownCertificateEffects()
        {
            foreach (var (_, item) in certificates)
            {
                if (item.State != CertificateState.Unlock) continue;
                if (!Module<CultivationModule>.Instance.TryGetCertificateData(item.CertificateId,
                        out var certificateData)) continue;
                // Certificates without a stored modifier are skipped, and TryGetAbility avoids
                // creating abilities during shutdown.
                if (!certificateModifiers.TryGetValue(item.CertificateId, out var modifier)) continue;
                foreach (var abilityType in certificateData.teacherAbilityType)
                {
                    if (TryGetAbility(abilityType, out var ability))
                    {
                        ability.UnregisterModifier(modifier);
                    }
                }
            }
        }

        string I_FinancialUser.GetFinancialName()
        {
            // Returns an empty name without an entity, otherwise the name with " - " and the
            // organization name when the main job has an organization.
            if (characterEntity == null)
            {
                return "";
            }

            if (TryGetJobSlot(JobNumber.Main, out var jobSlot))
            {
                if (jobSlot.Organization != null)
                {
                    return characterEntity.Name + " - " + jobSlot.Organization.GetName();
                }
            }

            return characterEntity.Name;
        }

        /// <summary>
        /// Shared by all staff; read on each access from the teacher sub-module.
        /// </summary>
        static TeacherSubModuleConfig config => Module<CharacterModule>.Instance.TeacherSubModule.TeacherSubModuleConfig;
    }
}
