/*
 * Designer-made asset holding the other-staff type, ability and race tables that
 * OtherStaffSubModule indexes on load, plus an item id and a maximum sale discount that defaults
 * to 0.5.
 */
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/OtherStaffSubModuleConfig")]
    public class OtherStaffSubModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public OtherStaffTypeDefinition[] otherStaffDefinitions;
        public StaffAbilityTypeDefinition[] abilityDefinitions;
        public OtherStaffRaceConfig[] OtherStaffRaceConfigs;

        [ItemSelector] public long darkFood;
        public float maxSaleDiscount = 0.5f;
    }
}
