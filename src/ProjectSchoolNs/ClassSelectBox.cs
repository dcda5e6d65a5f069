/*
 * A popup that lists every class in the organization module as a candidate row and closes when the
 * user left-clicks outside area. SetData stores the owning ClassSelectSlotUI before the rows are
 * built, because each row's select callback forwards the chosen class to that slot.
 */
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class ClassSelectBox : MonoBehaviour
    {
        public RectTransform area;

        public RectTransform classRoot;

        ClassSelectSlotUI slot;

        private void Update()
        {
            //越界关闭
            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                // The mouse position is moved into area's local space because area.rect is
                // expressed in local coordinates.
                var local = area.worldToLocalMatrix.MultiplyPoint(Module<InputModule>.Instance.MousePosition);
                if (!area.rect.Contains(local))
                {
                    Close();
                    return;
                }
            }
        }

        public void SetData(ClassSelectSlotUI slot)
        {
            this.slot = slot;
            Refresh();
        }

        void Refresh()
        {
            // Existing rows are destroyed first, so repeated refreshes never stack duplicate
            // candidates.
            Helpers.DestroyAllChild(classRoot);
            foreach (var item in Module<OrganizationModule>.Instance.ClassSubModule.ClassList)
            {
                var d = Zennerix.ObjectTable.GetUIDataInstanceComponment<ClassSelectCandidateUI>(layer: UILayer.MiddleUI, parent: classRoot);
                d.SetData(item);
                d.onSelect += () =>
                {
                    slot.Select(item);
                };
            }
        }

        public void Close()
        {
            Helpers.DestroySelf(this.gameObject);
        }
    }
}
