/*
 * Applies a configured rate factor to one custom property of a character entity taken from the
 * node's "entity" input, then continues to the "output" link. When no entity arrives or the entity
 * lacks that property type, nothing is written, but the output link is still followed.
 */
using Zennerix.CharacterSystem;
using XNode;
using ProjectSchoolNs.MissionNs;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;

namespace Zennerix.MissionSystem
{
    public class SetCharacterPropertValueRateFactor : MissionActionNode
    {
        [UnityEngine.SerializeField] private CharacterCustomPropertyType propertyType;
        [UnityEngine.SerializeField] private float valueRateFactor;
        [UnityEngine.SerializeField] private bool entity = false;
        
        MissionActionLink output;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var entityInput = GetInputValue("entity", default(CharacterEntity));

            if (entityInput != null)
            {
                // An unconnected factor port falls back to the serialized valueRateFactor.
                var factorInput = GetInputValue("valueRateFactor", valueRateFactor);
                if (entityInput.TryGetCharacterCustomProperty(propertyType, out ICharacterCustomProperty characterCustomProperty))
                {
                   characterCustomProperty.SelfValueRateFactor.RawValue= factorInput;
                }
            }
            
            TryActionConnectNode("output");
        }
    }
}
