/*
 * Shows one member job definition as a colored, named tile. Dragging it with the left mouse button
 * asks the owning court edit panel to add a point for that job and drag it.
 */
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 显示留有未被选取的点事的UI
    /// </summary>
    public class PositionDefinitionElementUI : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        [SerializeField] private Image bg;
        [SerializeField] private TMP_Text nameTxt;

        private ClubCourtEditPanel owner;
        private ClubModData.MemberJobDefinitionProxy data;

        public void SetData(ClubCourtEditPanel owner, ClubModData.MemberJobDefinitionProxy data)
        {
            this.owner = owner;
            this.data = data;

            bg.color = data.Color;
            nameTxt.text = data.NameI18n.GetText();
        }

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            this.owner.AddPointAndDrag(this.data);
        }

        /// <summary>
        /// The empty drag handlers are needed because Unity's event system only starts a drag on an
        /// object that implements IDragHandler.
        /// </summary>
        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
        }
    }
}
