/*
 * A screen-space label for one position, colored and named after its job. Each frame it follows
 * the position's point as seen by the panel's camera, and a right click on it asks the owner panel
 * to remove that position.
 */
using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.ClubNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubCourtPositionElementUI : MonoBehaviour, IPointerClickHandler, IEventSystemHandler
    {
        [SerializeField]
        private Image bg;

        [SerializeField]
        private TMP_Text nameText;

        /// <summary>
        /// World-space height above the point at which the label is placed.
        /// </summary>
        [SerializeField]
        private float pivotOffset;

        private ClubCourtEditPanel owner;

        private MemberJobDefinitionProxy memberJobDefinitionProxy;

        private StrategyPosition data;

        public void SetData(ClubCourtEditPanel owner, MemberJobDefinitionProxy memberJobDefinitionProxy, StrategyPosition data)
        {
            this.owner = owner;
            this.memberJobDefinitionProxy = memberJobDefinitionProxy;
            this.data = data;
            bg.color = memberJobDefinitionProxy.Color;
            nameText.text = memberJobDefinitionProxy.NameI18n.GetText();
        }

        private void Update()
        {
            // The point is reread every frame, so the label follows drags once SyncToPoint has
            // updated the data.
            Vector3 position = owner.ModelPivot.TransformPoint(data.point);
            Vector3 screenPosition = owner.Cam.WorldToScreenPoint(position + Vector3.up * pivotOffset);
            base.transform.position = screenPosition;
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Only the right button removes the position; other clicks do nothing.
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                owner.RemovePoint(data);
            }
        }
    }
}
