/*
 * Stores cat social values in the inherited Vector4: affinity in x, health in y, and two unnamed
 * slots in z and w. Every setter clamps to 0..1 and setup starts all four at 1. There is no update
 * override here, so these values do not decay over time in this class.
 */
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [System.Serializable]
    public class CatSocialProperty : CharacterCustomProperty_Vector
    {
        public float Affinity
        {
            get => value.x;
            set
            {
                // The value is assigned and then clamped, so 1.5 is stored as 1 and -0.2 as 0.
                this.value.x = value;
                this.value.x = Mathf.Clamp(this.value.x, 0, 1);
            }
        }

        public float Health
        {
            get => value.y;
            set
            {
                this.value.y = value;
                this.value.y = Mathf.Clamp(this.value.y, 0, 1);
            }
        }

        public float placeholder1
        {
            get => value.z;
            set
            {
                this.value.z = value;
                this.value.z = Mathf.Clamp(this.value.z, 0, 1);
            }
        }

        public float placeholder2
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
        
        /// <summary>
        /// This nested factory ties the class to the CatSocialProperty property type key.
        /// </summary>
        private class CatSocialPropertyFactory : VectorPropertyFactory<CatSocialProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.CatSocialProperty;
        }
    }
}
