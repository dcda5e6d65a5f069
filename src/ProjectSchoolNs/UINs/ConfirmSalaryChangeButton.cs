/*
 * A button that applies pending teacher salary changes. While enabled it subscribes to the staff
 * sub-module's change event and refreshes at once, so `interactable` mirrors
 * HasTeacherModifySalary. Awake wires the click handler only once.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.UINs
{
    public class ConfirmSalaryChangeButton : MonoBehaviour
    {
        public Button button;
        void Awake()
        {
            button.onClick.AddListener(OnClickConfirm);
        }
        void OnClickConfirm()
        {
            Module<CharacterModule>.Instance.StaffSubModule.ApplyTeacherModifySalary(true);
        }

        void OnEnable()
        {
            Module<CharacterModule>.Instance.StaffSubModule.OnModifySalaryChanged += OnModifySalaryChanged;
            OnModifySalaryChanged();
        }

        void OnModifySalaryChanged()
        {
            button.interactable = Module<CharacterModule>.Instance.StaffSubModule.HasTeacherModifySalary;
        }

        void OnDisable()
        {
            // Unsubscribing here pairs with the subscription in OnEnable, so a disabled button no
            // longer reacts to salary changes.
            Module<CharacterModule>.Instance.StaffSubModule.OnModifySalaryChanged -= OnModifySalaryChanged;
        }
    }
}
