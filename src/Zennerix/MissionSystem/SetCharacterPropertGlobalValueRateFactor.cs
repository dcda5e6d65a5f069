/*
 * Mission action that sets the global value rate of one custom character property type. It reads
 * valueRateFactor from its input, falling back to the serialized value, and writes it as RawValue
 * on that type's factory if CharacterPropertyModule has one. The output link fires in either case.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs;

namespace Zennerix.MissionSystem
{
    public class SetCharacterPropertGlobalValueRateFactor : MissionActionNode
    {
        [UnityEngine.SerializeField] 
        private CharacterCustomPropertyType propertyType;

        [UnityEngine.SerializeField] 
        private float valueRateFactor;

        private MissionActionLink output;
        
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var vrf = GetInputValue("valueRateFactor", valueRateFactor);
            if (Module<CharacterPropertyModule>.Instance.TryGetPropertyFactory(propertyType, out var factory))
            {
                factory.GlobalValueRate.RawValue = vrf;
            }
            TryActionConnectNode("output");
        }
    }
}
