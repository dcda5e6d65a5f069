/*
 * Staff race config for other staff types; it adds a type plus ranges that are rolled for main and
 * management ability.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(fileName = "OtherStaffRaceConfig", menuName = "DataTable/Character/OtherStaffRaceConfig")]
    public class OtherStaffRaceConfig : StaffRaceConfig
    {
        public OtherStaffType type;
        public Vector2 mainAbilityRange = new(1, 1);
        public Vector2 managementRange;

        /// <summary>
        /// Both Roll properties produce a new random value on every read, so read once and keep the
        /// result when one value is needed.
        /// </summary>
        public float RollMainAbility => CydaLin.Kit.RandomVector2(mainAbilityRange);
        public float RollManagingAbility => CydaLin.Kit.RandomVector2(managementRange);
        /// <summary>
        /// Resolves the type's definition through the character module on each access.
        /// </summary>
        public OtherStaffTypeDefinition typeDefinition => Module<CharacterModule>.Instance.OtherStaffSubModule.GetDefinition(type);
    }
}
