/*
 * Shows an NPC's comment: SetData runs the base setup, then fills the legacy UI Text with the
 * NPC's localized comment.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class NPCDescriptionWidget : UIInfoWidget<NPC> {
        public Text description;
        public override void SetData( NPC data)
        {
            base.SetData( data );
            description.text = data.NpcCommentI18n.GetText();
        }
    }
}
