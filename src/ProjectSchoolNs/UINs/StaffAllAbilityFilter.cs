/*
 * In Awake, pairs each column title with a StaffAbilityType in enum order. Each title gets that
 * ability's icon on its first child's Image and a localized tooltip. A compare pair is also added
 * to the group filter, so clicking the title sorts by that ability. Pairing stops at the shorter
 * of the enum and the title array, and later entries of the other are left untouched.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class StaffAllAbilityFilter : MonoBehaviour
    {
        public CharacterGroupFilter filter;
        public GameObject[] columnTitles;

        void Awake()
        {
            int i = 0;
            foreach (var abilityType in EnumUtil<StaffAbilityType>.values)
            {
                if(i >= columnTitles.Length) { break; }
                var title = columnTitles[i];
                title.transform.GetChild(0).GetComponent<Image>().sprite = SpriteTable.GetStaffAbilityIcon(abilityType);
                title.GetComponent<ButtonEvent>().tipsTextI18n = new I18nText { Value = TextTable.StaffAbilityTypeDicText(abilityType) };
                filter.ComparePairs.Add(new CharacterGroupFilter.ButtonComparePair
                {
                    Btn = title.GetComponent<Button>(),
                    CharacterCompare = new CharacterCompare_TeacherProperty { type = abilityType }
                });
                i++;
            }
        }
    }
}
