/*
 * Models a character's work stress as a value derived from an internal accumulator that runs on
 * twice the configured range. Each UpdateValue reads the Difficulty/Ability ratio of the
 * organization behind the main job slot, or the club slot for students, but only when that slot is
 * a regulator. A ratio above 1 pushes the accumulator up until the clamp stops it; otherwise the
 * accumulator settles toward the ratio. The published value is half the accumulator, clamped, and
 * it drives the stage, the stage factor, valueUp and the choice of satisfaction modifier in
 * UpdateSatisfaction.
 */
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public class WorkStress : CommonCharacterConfigProperty_Float
    {
        /// <summary>
        /// The accumulator can reach twice the range's upper bound; value is this halved, so an
        /// internalValue of 1 shows as 0.5.
        /// </summary>
        [SerializeField] protected float internalValue;

        /// <summary>
        /// 上一帧压力值;
        /// </summary>
        float lastUpdateValue;

        /// <summary>
        /// 压力值改变方向;
        /// </summary>
        public float valueUp;


        /// <summary>
        /// 工作压力阶段档位系数
        /// </summary>
        public float workStressStageFator;

        /// <summary>
        /// 工作压力状态
        /// </summary>
        public WorkStressStageEnum WorkStressStageEnum
        {
            // The nested switches give these bounds: up to 0.125 is VeryGood, up to 0.25 Good, up
            // to 0.5 Normal, up to 0.75 Bad, below 1 VeryBad, and 1 or more Crash. For example,
            // 0.6 is Bad.
            get
            {
                return value switch
                {
                    <= 0.75f => value switch
                    {
                        <= 0.25f => value switch
                        {
                            <= 0.125f => WorkStressStageEnum.VeryGood,
                            _ => WorkStressStageEnum.Good,
                        },
                        <= 0.5f => WorkStressStageEnum.Normal,
                        _ => WorkStressStageEnum.Bad,
                    },
                    < 1f => WorkStressStageEnum.VeryBad,
                    _ => WorkStressStageEnum.Crash,
                };
            }
        }

        public bool isCrashes => value >= 1;

        private SatisfactionModifyerConfig satisfactionModifyerConfig;

        protected override void OnSetup()
        {
            base.OnSetup();
            this.internalValue = 0;
            // Fetched once at setup and reused by UpdateSatisfaction for the low-stress stages.
            this.satisfactionModifyerConfig = FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.GetSatisfactionModifyerConfig("工作轻松");
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            // At most one of the two modifiers stays on. The low stages set the fetched modifier
            // at 0.7 or 0.3 and remove config.Satisfaction. Bad and worse set config.Satisfaction,
            // scaled by the current value, and remove the other. Normal removes both.
            switch (WorkStressStageEnum)
            {
                case WorkStressStageEnum.VeryGood:
                    characterEntity.SetSatisfactionMdify(satisfactionModifyerConfig, 0.7f);
                    characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
                    break;
                case WorkStressStageEnum.Good:
                    characterEntity.SetSatisfactionMdify(satisfactionModifyerConfig, 0.3f);
                    characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
                    break;
                case WorkStressStageEnum.Normal:
                    characterEntity.RemoveSatisfactionModifyer(satisfactionModifyerConfig);
                    characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
                    break;
                case WorkStressStageEnum.Bad:
                    characterEntity.SetSatisfactionMdify(config.Satisfaction, this.value);
                    characterEntity.RemoveSatisfactionModifyer(satisfactionModifyerConfig);
                    break;
                case WorkStressStageEnum.VeryBad:
                {
                    characterEntity.SetSatisfactionMdify(config.Satisfaction, this.value);
                    characterEntity.RemoveSatisfactionModifyer(satisfactionModifyerConfig);
                    break;
                }
                case WorkStressStageEnum.Crash:
                {
                    characterEntity.SetSatisfactionMdify(config.Satisfaction, this.value);
                    characterEntity.RemoveSatisfactionModifyer(satisfactionModifyerConfig);
                    break;
                }
            }
        }

        protected override void UpdateValue(float deltaTime)
        {
            lastUpdateValue = this.value;
            var mainSlot = characterEntity.CharacterInfo.Job.MainJobSlot;
            // Students are judged by their club slot rather than the main job slot.
            if (characterEntity.CharacterInfo.Job is Student)
            {
                mainSlot = characterEntity.CharacterInfo.Job.ClubOrganization;
            }
            // Stays 1 unless the slot is a regulator, so for everyone else the accumulator settles
            // at 1 and value at 0.5, the Normal stage.
            float divideValue = 1f;
            float defaultGradient = FinalValueRate;

            if (mainSlot is { isRegulator: true })
            {
                // The ratio is clamped to 0..2, and an Ability of 0 counts as 2. A ratio of 1.5
                // also multiplies the rate by 1.5.
                divideValue = Mathf.Clamp(mainSlot.Organization.BearStress.Ability == 0 ?  2 : mainSlot.Organization.BearStress.Difficulty / mainSlot.Organization.BearStress.Ability, 0, 2);
                if (divideValue > 1)
                {
                    defaultGradient *= divideValue;
                }
            }

            // Above 1 the accumulator rises each update with no target, until the clamp stops it
            // at twice the upper bound; with an upper bound of 1 that means a value of 1 and the
            // Crash stage. Otherwise it moves toward the ratio at the plain rate without
            // overshooting.
            if (divideValue > 1)
            {
                internalValue += deltaTime * defaultGradient;
            }
            else
            {
                internalValue = Mathf.MoveTowards(internalValue, divideValue, deltaTime * defaultGradient);
            }

            // The stage is read before value is recomputed below, so the factor matches the value
            // from the previous update.
            switch (this.WorkStressStageEnum)
            {
                case WorkStressStageEnum.VeryGood:
                    this.workStressStageFator = 0;
                    break;
                case WorkStressStageEnum.Good:
                    this.workStressStageFator = 0.5f;
                    break;
                case WorkStressStageEnum.Normal:
                    this.workStressStageFator = 1;
                    break;
                case WorkStressStageEnum.Bad:
                    this.workStressStageFator = 2;
                    break;
                case WorkStressStageEnum.VeryBad:
                    this.workStressStageFator = 3;
                    break;
                case WorkStressStageEnum.Crash:
                    this.workStressStageFator = 4;
                    break;
            }

            {
                //边界
                internalValue = Mathf.Clamp(internalValue, config.propertyRange.x, 2 * config.propertyRange.y);
                // Halving maps the accumulator back onto the configured range.
                value = Mathf.Clamp(internalValue / 2f, config.propertyRange.x, config.propertyRange.y);
            }

            //判断工作评价的上升下降
            if (lastUpdateValue > this.value)
            {
                valueUp = -1;
            }
            else if (lastUpdateValue < this.value)
            {
                valueUp = 1;
            }
            else
            {
                // Also the result when the clamp keeps value pinned at a bound.
                valueUp = 0;
            }
        }

        #region Factory

        class WorkStressPropertyPropertyFactory : CommonPropertyFactory<WorkStress>
        {
            public WorkStressPropertyPropertyFactory() { }
            #region Overrides

            /// <summary>
            /// Overrides the boxed default with 0.5.
            /// </summary>
            public override object DefaultPropertyValue => 0.5f;

            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.WorkStress;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                // Looks up the "WorkStress" entry of the property module's config dictionary when
                // Init runs.
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["WorkStress"];
            }

            #endregion
        }

        #endregion
    }
}
