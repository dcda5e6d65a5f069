/*
 * Lists a staff member's abilities in order and redraws whenever the staff's abilities change;
 * characters whose job isn't Staff hide the widget.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class StaffAbilityWidget : UIInfoWidget<Character>
    {
        public CommonPropertyCellV2 abilityPrefab;
        public Transform abilityRoot;
        SimpleElementContainer<CommonPropertyCellV2> abilityPool;
        Staff staff;
        public override void SetData(Character data)
        {
            // The same character only redraws, keeping the existing subscription.
            if (this.data == data)
            {
                Refresh();
                return;
            }
            if (staff != null)
            {
                // The previous staff's handler is removed before switching so that staff no longer
                // redraws this widget.
                staff.OnAbilityChanged -= Refresh;
            }
            base.SetData(data);
            staff = data.Job as Staff;
            if (staff == null)
            {
                gameObject.SetActive(false);
                return;
            }
            gameObject.SetActive(true);
            staff.OnAbilityChanged += Refresh;
            Refresh();
            return;
        }
        private void OnDisable()
        {
            if (staff != null)
            {
                staff.OnAbilityChanged -= Refresh;
            }
        }
        private void Refresh()
        {
            if (staff == null)
            {
                return;
            }
            if (abilityPool == null)
            {
                // The pool is created on first refresh; its factory instantiates a visible copy of
                // abilityPrefab under abilityRoot.
                abilityPool = new(() =>
                {
                    var item = Instantiate(abilityPrefab, abilityRoot);
                    item.gameObject.SetActive(true);
                    return item;
                });
            }
            using (var scope = abilityPool.InitVisibleElementByScope())
                foreach (var (t, p) in staff.GetAbilitysInOrder())
                {
                    // Each ability takes one pooled cell within the scope.
                    var el = scope.TakeOne();
                    el.SetStaffAbility(t, p);
                    // Cells are reused, so the color is reset to white before the main ability of
                    // an OtherStaff is highlighted.
                    el.ValueCounter.color = Color.white;
                    if (t == (staff as OtherStaff)?.mainAbilityType)
                        el.ValueCounter.color = ColorPlatteUtil.GlobalTable.KeyColorImage_normal;
                }
        }
    }

}
