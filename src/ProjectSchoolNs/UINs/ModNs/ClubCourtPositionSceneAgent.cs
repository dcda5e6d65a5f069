using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.CharacterNs.DrawNs;
using ProjectSchoolNs.ClubNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubCourtPositionSceneAgent : MonoBehaviour
    {
        private ClubCourtEditPanel owner;

        private StrategyPosition data;

        [SerializeField]
        private CharacterAppearancePreview preview;

        /// <summary>
        /// Exposes the same StrategyPosition instance the category holds, so SyncToPoint writes
        /// directly into the category's data.
        /// </summary>
        public StrategyPosition Data => data;

        public void SetData(ClubCourtEditPanel owner, MemberJobDefinitionProxy memberJobDefinitionProxy, StrategyPosition data)
        {
            this.owner = owner;
            this.data = data;
            Vector3 position = owner.ModelPivot.TransformPoint(data.point);
            base.transform.position = position;
            // The stored yaw is applied on top of the pivot's rotation.
            base.transform.rotation = owner.ModelPivot.rotation * Quaternion.Euler(0f, data.RotY, 0f);
            preview.Drawer.SetAnimation(memberJobDefinitionProxy.AnimationId, 1);
        }
    }
}
