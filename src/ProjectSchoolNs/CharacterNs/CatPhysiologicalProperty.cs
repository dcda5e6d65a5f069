/*
 * Packs four cat needs into the inherited Vector4: hunger in x, intestinal in y, entertainment in
 * z and sleep in w. Setup fills all four with 1, and every update drains them at rates taken from
 * the cat module config.
 */
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public class CatPhysiologicalProperty : CharacterCustomProperty_Vector
    {
        public float Hunger
        {
            get => value.x;
            set
            {
                // The setter stores the value first and then clamps it, so out-of-range input is
                // kept as 0 or 1. The other three setters work the same way.
                this.value.x = value;
                this.value.x = Mathf.Clamp(this.value.x, 0, 1);
            }
        }

        public float Intestinal
        {
            get => value.y;
            set
            {
                this.value.y = value;
                this.value.y = Mathf.Clamp(this.value.y, 0, 1);
            }
        }

        public float Entertainment
        {
            get => value.z;
            set
            {
                this.value.z = value;
                this.value.z = Mathf.Clamp(this.value.z, 0, 1);
            }
        }

        public float Sleep
        {
            get => value.w;
            set
            {
                this.value.w = value;
                this.value.w = Mathf.Clamp(this.value.w, 0, 1);
            }
        }
        private CatModuleConfig config => Module<CharacterModule>.Instance.CatSubModule.config;
        
        protected override void OnSetup()
        {
            this.value = Vector4.one;
        }
        
        
        protected override void OnUpdate(float deltaTime)
        {
            base.OnUpdate(deltaTime);

            Sleep -= deltaTime * config.CatSleepFactor;
            Entertainment -= deltaTime * config.CatEntertainmentFactor;
            // This is computed before Hunger changes, so Intestinal drops by the hunger actually
            // lost. For example, with Hunger 0.1, deltaTime 2 and factor 0.5, the drain is 1 but
            // _hunger is 0.1. Hunger then clamps to 0 and Intestinal falls by only 0.1.
            var _hunger = Mathf.Min(Hunger, deltaTime * config.CatHungerFactor);
            Hunger -= deltaTime * config.CatHungerFactor;
            Intestinal -= _hunger;
        }

        /// <summary>
        /// This nested factory ties the class to the CatPhysiologicalProperty property type key.
        /// </summary>
        private class CatPhysiologicalPropertyFactory : VectorPropertyFactory<CatPhysiologicalProperty>
        {
            public override CharacterCustomPropertyType PropertyType =>
                CharacterCustomPropertyType.CatPhysiologicalProperty;
        }
    }
}
