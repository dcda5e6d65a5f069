/*
 * Tracks how hot or cold a character feels as a value where TooCold pulls toward 0, TooHot toward
 * 1, and 0.5 is neutral. About every 3 seconds it looks up the room under the character and moves
 * the value toward 0 or 1 if that room's facility reports a cold or hot problem, otherwise back
 * toward 0.5. Cold rooms can also queue a behaviour and randomly give influenza, and hot rooms can
 * queue a behaviour. UpdateSatisfaction then turns the value into either a hot or a cold
 * satisfaction modifier.
 */
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs.SatisfactionNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FacilityNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class TemperatureNeeded : CommonCharacterConfigProperty_Float
    {
        /// <summary>
        /// Looked up once by name in OnSetup from the satisfaction sub-module; hot applies above
        /// 0.6, cool below 0.4.
        /// </summary>
        private SatisfactionModifyerConfig hotSatisfactionModifyerConfig;
        private SatisfactionModifyerConfig coolSatisfactionModifyerConfig;
        /// <summary>
        /// Accumulates deltaTime between checks and is reset to 0 each time a check runs.
        /// </summary>
        private float checkTime;


        private class TemperatureNeededFactory : CommonPropertyFactory<TemperatureNeeded>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.TemperatureNeeded;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["TemperatureNeeded"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 0.5f;
            this.hotSatisfactionModifyerConfig = FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.GetSatisfactionModifyerConfig("炎热");
            coolSatisfactionModifyerConfig = FrameworkNs.Module<CharacterModule>.Instance.SatisfactionSubModule.GetSatisfactionModifyerConfig("寒冷");
        }

        protected override void UpdateValue(float deltaTime)
        {
            this.checkTime += deltaTime;
            // Because a check runs only once 3 s have built up, the MoveTowards steps below use 3
            // * FinalValueRate without deltaTime, roughly a per-second rate over the interval.
            if (this.checkTime < 3)
            {
                return;
            }

            this.checkTime = 0;
            if (FrameworkNs.Module<MapModule>.Instance.TryGetArea(this.characterEntity.GridPositionInt3, out Area area))
            {
                if (area is Room room)
                {
                    // A room without a facility leaves the value unchanged for this check, not
                    // even easing toward 0.5.
                    if (!FrameworkNs.Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out MapFacility mapFacility))
                    {
                        return;
                    }

                    // TooCold is tested first, so if a facility reports both problems, only the
                    // cold branch runs.
                    if (mapFacility.FacilityProblemDic.ContainsKey(FacilityOpenConditionType.TooCold))
                    {
                        this.value = Mathf.MoveTowards(this.value, 0, 3 * this.FinalValueRate);

                        // The current step's behaviour is added only when the facility's
                        // Temperature is below 30, and only for a behaviour id other than 0.
                        if (mapFacility.Temperature < 30f && mapFacility.FacilityProblemDic[FacilityOpenConditionType.TooCold] is FacilityTempertureCondition TC)
                        {
                            if (TC.currentStep.behaviour != 0)
                            {
                                characterEntity.AddBehaviourGroupById(TC.currentStep.behaviour, null);
                            }
                        }

                        if (Owner.Job is Student)
                        {
                            float corporeity = this.characterEntity.CharacterInfo.baseProperty.corporeity.Value;
                            // Higher corporeity lowers the infection chance. At 0 the threshold is
                            // 0.95, a 5% chance per check; at 12.5 it is 0.975, or 2.5%; at 25 or
                            // more it is 1, so no roll exceeds it.
                            float randomCheck = Mathf.Lerp(0.95f, 1, corporeity / 25);
                            if (UnityEngine.Random.Range(0, 1f) > randomCheck)
                            {
                                // Deferred through the timer so the influenza trait is requested
                                // after this property's update returns, not during it.
                                FrameworkNs.Singleton<FrameworkNs.TimerManager>.Instance.AddDelayCall(0.0001f, FrameworkNs.TimeMode.GameTime, () =>
                                {
                                    this.characterEntity.GetCharacterCustomProperty<InfluenzaProperty>(CharacterCustomPropertyType.Influenza, true);
                                });
                            }
                        }
                        else
                        {
                            // Non-students get a flat 1% chance per cold check.
                            if (UnityEngine.Random.Range(0, 1f) > 0.99f)
                            {
                                FrameworkNs.Singleton<FrameworkNs.TimerManager>.Instance.AddDelayCall(0.0001f, FrameworkNs.TimeMode.GameTime, () =>
                                {
                                    this.characterEntity.GetCharacterCustomProperty<InfluenzaProperty>(CharacterCustomPropertyType.Influenza, true);
                                });
                            }
                        }
                    }
                    else if (mapFacility.FacilityProblemDic.ContainsKey(FacilityOpenConditionType.TooHot))
                    {
                        this.value = Mathf.MoveTowards(this.value, 1, 3 * this.FinalValueRate);

                        if (mapFacility.Temperature > 60f && mapFacility.FacilityProblemDic[FacilityOpenConditionType.TooHot] is FacilityTempertureCondition TH)
                        {
                            if (TH.currentStep.behaviour != 0)
                            {
                                characterEntity.AddBehaviourGroupById(TH.currentStep.behaviour, null);
                            }
                        }
                    }
                    else
                    {
                        // A room without temperature problems recovers at 10 times the cold or hot
                        // step; for example, rate 0.01 moves up to 0.3 per check.
                        this.value = Mathf.MoveTowards(this.value, 0.5f, 3 * this.FinalValueRate * 10);
                    }
                }
                else
                {
                    // Outside a room, or with no area at all, recovery runs at 3 times the base
                    // step.
                    this.value = Mathf.MoveTowards(this.value, 0.5f, 3 * this.FinalValueRate * 3);
                }
            }
            else
            {
                this.value = Mathf.MoveTowards(this.value, 0.5f, 3 * this.FinalValueRate * 3);
            }
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            // Each branch removes the opposite modifier, so at most one of hot and cold is applied
            // at a time.
            if (this.value > 0.6f)
            {
                this.characterEntity.SetSatisfactionMdify(this.hotSatisfactionModifyerConfig, this.value);
                this.characterEntity.RemoveSatisfactionModifyer(this.coolSatisfactionModifyerConfig);
            }
            else if (this.value < 0.4f)
            {
                this.characterEntity.SetSatisfactionMdify(this.coolSatisfactionModifyerConfig, this.value);
                this.characterEntity.RemoveSatisfactionModifyer(this.hotSatisfactionModifyerConfig);
            }
            else
            {
                this.characterEntity.RemoveSatisfactionModifyer(this.hotSatisfactionModifyerConfig);
                this.characterEntity.RemoveSatisfactionModifyer(this.coolSatisfactionModifyerConfig);
            }
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            characterEntity.RemoveSatisfactionModifyer(this.hotSatisfactionModifyerConfig);
            characterEntity.RemoveSatisfactionModifyer(this.coolSatisfactionModifyerConfig);
        }
    }
}
