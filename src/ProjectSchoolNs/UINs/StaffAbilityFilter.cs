/*
 * Filter header for staff lists, plus extension methods for its manager. On Start the filter shows
 * its text label, finds an IStaffAbilityFilterManager among its parents and registers with it.
 * Registration stores the filter, asks the manager for an ability type to show, then runs and
 * clears any callbacks that cards queued while waiting. Showing a type swaps the label for that
 * type's icon and points each teacher-property comparer in the CharacterGroupFilter on this object
 * at the type, so sorting follows the chosen ability.
 */
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using TMPro;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    internal static class StaffAbilityFilterManagerExtensions
    {
        public static void Register(this IStaffAbilityFilterManager manager, StaffAbilityFilter filter)
        {
            manager.filter = filter;
            manager.RefreshFilter();
            manager.onFilterRegistered?.Invoke(filter);
            // Clearing means each queued callback runs only once; cards set up later read
            // manager.filter directly.
            manager.onFilterRegistered = null;
        }

        public static void RefreshFilter(this IStaffAbilityFilterManager manager)
        {
            // Returns when the manager is null or has no live filter, since the null-conditional
            // yields null and Unity's ! treats that as missing.
            if (!manager?.filter)
            {
                return;
            }
            if (manager.TryGetAbilityType(out var abilityType))
            {
                manager.filter.ShowAbilityType(abilityType);
            }
            else
            {
                manager.filter.HideAbilityType();
            }
        }
    }

    public class StaffAbilityFilter : MonoBehaviour
    {
        public Image abilityIcon;
        public TextMeshProUGUI abilityText;

        public StaffAbilityType abilityType { get; private set; }

        public bool isShowingAbilityType { get; private set; } = false;

        CharacterGroupFilter groupFilter;
        public IStaffAbilityFilterManager manager { get; private set; }

        void Start()
        {
            groupFilter = GetComponent<CharacterGroupFilter>();
            // Starts in the text state before registering; Register's RefreshFilter may then
            // switch to a type.
            HideAbilityType();
            manager = GetComponentInParent<IStaffAbilityFilterManager>();
            manager?.Register(this);
        }

        public void ShowAbilityType(StaffAbilityType abilityType)
        {
            this.abilityType = abilityType;
            isShowingAbilityType = true;
            abilityIcon.sprite = SpriteTable.GetStaffAbilityIcon(abilityType);
            // The icon/label swap happens only when a text label is assigned; the icon sprite is
            // set either way.
            if (abilityText)
            {
                abilityIcon.gameObject.SetActive(true);
                abilityText.gameObject.SetActive(false);
            }

            // groupFilter is fetched in Start, so this expects a CharacterGroupFilter on the same
            // object before a type is shown.
            foreach (var button in groupFilter.ComparePairs)
            {
                if (button.CharacterCompare is CharacterCompare_TeacherProperty property)
                {
                    property.type = abilityType;
                }
            }
        }

        public void HideAbilityType()
        {
            isShowingAbilityType = false;
            if (abilityText)
            {
                abilityIcon.gameObject.SetActive(false);
                abilityText.gameObject.SetActive(true);
            }
        }
    }
}
