/*
 * Contract through which the character system drives a custom property: owner, type, factory,
 * boxed value, final rate, and the lifecycle calls Setup, DayStart, Update, DayEnd and Shutdown.
 */
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs
{
    public interface ICharacterCustomProperty
    {
        CharacterEntity Owner { get; }
        
        CharacterCustomPropertyType PropertyType { get; set; }

        AbstractCharacterPropertyFactory Factory { get; set; }
        
        bool isDestroy { get; set; }

        object Value { get; }
        
        void Setup(CharacterEntity characterEntity);

        void Shutdown();

        void DayStart();
        
        void Update(float deltaTime);
        
        void DayEnd();

        float FinalValueRate { get; }
    }
}
