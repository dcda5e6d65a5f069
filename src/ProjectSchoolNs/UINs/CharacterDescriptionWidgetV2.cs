/*
 * Shows a one-line description for a character based on the type of its Job, and hides itself for
 * jobs it has no text for.
 */
namespace ProjectSchoolNs.UINs
{
    using FrameworkNs;
    using ProjectSchoolNs.CharacterNs;
    using TMPro;
    using UnityEngine;

    public class CharacterDescriptionWidgetV2 : DataUIBase<Character>
    {
        [SerializeField]
        TextMeshProUGUI description;

        protected override void RefreshUI(Character data)
        {
            // Null data returns early, so the widget keeps whatever visibility and text it had
            // from the previous character.
            if (data is null)
            {
                return;
            }

            // Checks run in the order NPC, President, Cat. An NPC reads its own localized comment,
            // while the other two use fixed localization keys.
            if (data.Job is NPC npc)
            {
                this.gameObject.SetActive(true);
                this.description.text = npc.NpcCommentI18n.GetText();
            }
            else if (data.Job is President)
            {
                this.gameObject.SetActive(true);
                this.description.text = Framework.I18nMgr.GetText("学园缔造家");
            }
            else if (data.Job is Cat)
            {
                this.gameObject.SetActive(true);
                this.description.text = Framework.I18nMgr.GetText("这是一个可爱的小家伙");
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
