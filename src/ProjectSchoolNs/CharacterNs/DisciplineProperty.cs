/*
 * Models a character's discipline as a float that drifts each update toward a target set by
 * organizational stress. UpdateValue derives that target from the Difficulty/Ability ratio of the
 * main job slot's organization, or of its parent for regulators and slots flagged
 * upManagementStress. It then either lowers the value at a fixed rate or moves it toward the
 * target, clamps it to the configured range and records the direction of change in valueUp.
 * DisciplineStage buckets the value into five stages, and the nested factory registers the
 * property with a default of 0.5.
 */
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public class DisciplineProperty : CommonCharacterConfigProperty_Float
    {
        [Tooltip("是否缺乏管教")]
        public bool lackDiscipline;

        [Tooltip("管理正常恢复目标值")]
        public float targetValue;

        /// <summary>
        /// 上一帧管理的值;
        /// </summary>
        float lastUpdateValue;

        public int valueUp;


        /// <summary>
        /// Upper bounds are checked in order, so 0.6 is below 0.75 but not below 0.5 and counts as
        /// Normal; 0.875 and above is VeryGood.
        /// </summary>
        public DisciplineStageEnum DisciplineStage
        {
            get
            {
                return value switch
                {
                    < 0.25f => DisciplineStageEnum.VeryBad,
                    < 0.5f => DisciplineStageEnum.Bad,
                    < 0.75f => DisciplineStageEnum.Normal,
                    < 0.875f => DisciplineStageEnum.Good,
                    _ => DisciplineStageEnum.VeryGood,
                };
            }
        }
        protected override void OnSetup()
        {
            base.OnSetup();
            // Starts each character near the middle, between 0.45 and 0.55.
            this.SetValue(Random.Range(0.45f, 0.55f));
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
        }

        protected override void UpdateValue(float deltaTime)
        {
            lastUpdateValue = this.value;
            var defaultGradient = FinalValueRate;

            var slot = characterEntity.CharacterInfo.Job.MainJobSlot;

            //有主管时 , 根据主管压力情况影响管教的目标值
            if(slot != null)
            {

                // A ratio of 1 means difficulty and ability are balanced. An Ability of 0 counts
                // as the maximum ratio of 2.
                var divideValue = 1f;
                if (slot.isRegulator || slot.upManagementStress)
                {
                    //如果是学生领导 , 或者是干部子女 , 受上级影响
                    var parent = slot.Organization.GetParent();
                    // A missing parent, or one of another organization type, leaves the ratio at
                    // 1, which gives a target of 0.5.
                    if (parent != null && parent is ProjectSchoolNs.OrganizationalNs.Organization parentOrganization)
                        divideValue = parentOrganization.BearStress.Ability == 0 ? 2 : parentOrganization.BearStress.Difficulty / parentOrganization.BearStress.Ability;
                    else
                        divideValue = 1f;
                }
                else
                {
                    divideValue = slot.Organization.BearStress.Ability == 0 ? 2 : slot.Organization.BearStress.Difficulty / slot.Organization.BearStress.Ability;
                }


                // Maps the ratio, clamped to 0..2, onto a target from 1 down to 0: a ratio of 0.5
                // gives 0.75, and a ratio of 1.5 gives 0.25.
                targetValue = 1f - Mathf.Clamp(divideValue, 0, 2) / 2f;

                if(targetValue < 0.5f)
                {
                    // Below a target of 0.5 the fall speeds up with the ratio, for example to 1.5
                    // times the base rate at a ratio of 1.5.
                    defaultGradient *= Mathf.Clamp(divideValue, 0, 2);
                }

            }
            else if(characterEntity.Job is Student)
            {
                //学生没有领导 , 所以目标值默认是降低
                targetValue = 0f;
            }
            else
            {
                //领导者应对压力 ....
                targetValue = 0.5f;
            }


            // A target under 0.5 is never approached: the value keeps falling at the plain rate
            // until the clamp stops it. Otherwise the value moves toward the target at three times
            // the rate, without overshooting.
            if (targetValue < 0.5f)
                this.value -= deltaTime * defaultGradient;
            else
                value = Mathf.MoveTowards(this.value, this.targetValue, deltaTime * defaultGradient * 3);

            {
                //边界
                value = Mathf.Clamp(value, config.propertyRange.x, config.propertyRange.y);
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
                // Also the result when the clamp keeps the value pinned at a range bound.
                valueUp = 0;
            }
        }

        /// <summary>
        /// Reports whether a student's leadership is overloaded. Regulators look at the leaders of
        /// the parent organization, and other students at the leaders of their own. Non-students,
        /// characters without a main slot, and regulators whose parent is missing, of another type
        /// or without leader slots all give false. No member in any leader slot gives true.
        /// </summary>
        private bool CheckLackDiscipline()
        {
            var slot = characterEntity.CharacterInfo.Job.MainJobSlot;

            //不是学生直接false
            if(slot == null || characterEntity.CharacterInfo.Job is not Student)
                return false;

            //领导者获取上层领导  , 学生获取同层领导
            if (slot.isRegulator)
            {
                //获取父级国库
                var parent = slot.Organization.GetParent();
                if (parent == null)
                    return false;

                if (parent is not ProjectSchoolNs.OrganizationalNs.Organization parentOrganization)
                    return false;

                // The list comes from the collection pool, and the using declaration disposes its
                // scope when this branch returns.
                using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<JobSlot>>(out var jobSlots);
                parentOrganization.GetLeaderJobSlots(jobSlots); //获取领导者位置
                if (jobSlots.Count <= 0)
                    return false;

                CharacterEntity target = null;

                //遍历
                foreach (var jobSlot in jobSlots)
                {
                    // Each slot with members overwrites target, so the first member of the last
                    // such slot is the one checked.
                    var members = jobSlot.GetMembers();
                    if (members.Count > 0)
                        target = members[0];
                }

                if (target == null)
                    return true;

                // True once that leader's own organization is at or past the 管理压力超负荷 stress state.
                return target.CharacterInfo.Job.MainJobSlot.Organization.organizationStressState >= OrganizationalNs.OrganizationStressState.管理压力超负荷;
            }
            else
            {
                using var scope = FrameworkNs.PoolNs.CollectionPool.GetCollectionScope<List<JobSlot>>(out var jobSlots);
                slot.Organization.GetLeaderJobSlots(jobSlots); //获取领导者位置

                CharacterEntity target = null;

                foreach (var jobSlot in jobSlots)
                {
                    var members = jobSlot.GetMembers();
                    if (members.Count > 0)
                        target = members[0];
                }


                if (target == null)
                    return true;

                //判断组织状态!!!
                return target.CharacterInfo.Job.MainJobSlot.Organization.organizationStressState >= OrganizationalNs.OrganizationStressState.管理压力超负荷;
            }
        }
        #region Factory

        class DisciplinePropertyFactory : CommonPropertyFactory<DisciplineProperty>
        {
            public DisciplinePropertyFactory() { }
            #region Overrides

            /// <summary>
            /// Overrides the boxed default with 0.5, the middle of the start range used by OnSetup.
            /// </summary>
            public override object DefaultPropertyValue => 0.5f;

            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.DisciplineProperty;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                // Looks up the "Discipline" entry of the property module's config dictionary when
                // Init runs.
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Discipline"];
            }

            #endregion
        }

        #endregion
    }
}
