/*
 * Tracks a staff member's work energy. It drains while the character holds a main job slot, faster
 * under higher work stress and at half speed for a president, and recovers three times the base
 * rate without a slot. Below the config's base satisfaction threshold, the satisfaction modifier
 * is applied with the value as strength.
 */
using Zennerix.OrganizationSystem;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 工作精力
    /// </summary>
    [Serializable]
    public class WorkEnergy : CommonCharacterConfigProperty_Float
    {
        /// <summary>
        /// Fixed in OnSetup from the job at that time, 0.5 for a president and 1 otherwise; later
        /// job changes do not update it.
        /// </summary>
        private float presidentFator = 0;
        private float workStressStageFatorValue = 0;

        private class WorkEnergyPropertyFactory : CommonPropertyFactory<WorkEnergy>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.WorkEnergy;
            public override object DefaultPropertyValue => 1f;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["WorkEnergy"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 1;

            if (this.characterEntity.CharacterInfo.Job != null && this.characterEntity.CharacterInfo.Job.JobType == CharacterJobType.president)
            {
                this.presidentFator = 0.5f;
            }
            else
            {
                this.presidentFator = 1f;
            }
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            // Uses config.baseSatisfactionThreshold directly rather than the SatisfactionThreshold
            // property the other traits read.
            if (this.value < this.config.baseSatisfactionThreshold)
            {
                this.characterEntity.SetSatisfactionMdify(this.config.Satisfaction, this.value);
            }
            else
            {
                this.characterEntity.RemoveSatisfactionModifyer(this.config.Satisfaction);
            }
        }

        protected override void UpdateValue(float deltaTime)
        {
            // Non-staff lose this trait; a null job passes this check and is treated as having
            // no job slot.
            if (this.characterEntity.CharacterInfo.Job != null && (this.characterEntity.CharacterInfo.Job as Staff) == null)
            {
                this.isDestroy = true;
                return;
            }

            // Null when there is no job, which sends the update to the recovery branch.
            Zennerix.OrganizationSystem.JobSlot jobSlot = this.characterEntity.CharacterInfo.Job?.MainJobSlot;

            if (this.characterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress, out WorkStress WS))
            {
                this.workStressStageFatorValue = WS.workStressStageFator;
            }
            else
            {
                this.workStressStageFatorValue = 1f;
            }

            if (jobSlot != null)
            {
                // Example: rate 0.01, dt 1, president factor 0.5 and stress factor 2 drain 0.01;
                // with no slot, the same rate and dt would add 0.03.
                this.value -= deltaTime * FinalValueRate * this.presidentFator * this.workStressStageFatorValue;
            }
            else
            {
                this.value += deltaTime * FinalValueRate * 3f;
            }

            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }
    }
}
