/*
 * Screen-space label that follows the current target, either a character or an interactive slot,
 * and shows its name. A character takes precedence over a slot. SetTarget refreshes only when the
 * reference changes. Refresh decides visibility, position and text, and Update keeps the label
 * over a moving target.
 */
using Zennerix.CharacterSystem;
using Zennerix.Map;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using Zennerix;

namespace ProjectSchoolNs
{
    public class SelectTargetGui : MonoBehaviour
    {
        [FormerlySerializedAs("SelectTarget")]
        public TextMeshProUGUI targetName;

        public InteractiveSlot currentSlot;

        public CharacterEntity currentCharacter;

        public void SetTarget(InteractiveSlot interactiveTarget)
        {
            // Reference comparison, so passing the same target again does nothing. Setting a slot
            // does not clear the character, so a character already set still wins in Refresh.
            if (this.currentSlot != interactiveTarget)
            {
                this.currentSlot = interactiveTarget;
                this.Refresh();
            }
        }

        public void SetTarget(CharacterEntity interactiveTarget)
        {
            if (this.currentCharacter != interactiveTarget)
            {
                this.currentCharacter = interactiveTarget;
                this.Refresh();
            }
        }

        public void Refresh()
        {
            // Hides the label first, so it stays hidden when neither target is set. While the
            // GameObject is inactive Unity skips Update, so the label stops following until
            // Refresh activates it again.
            gameObject.SetActive(false);
            if (this.currentCharacter != null)
            {
                gameObject.SetActive(true);
                // Places the label half a world unit above the character's position.
                transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(currentCharacter.Position + Vector3.up * 0.5f);

                targetName.text = this.currentCharacter.CharacterInfo.CharacterName;
            }
            else
            {
                if (this.currentSlot != null)
                {
                    gameObject.SetActive(true);
                    transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(this.currentSlot.transform.position + Vector3.up * 0.5f);

                    // A slot is labeled with the name of the furniture that owns it.
                    targetName.text = this.currentSlot.OwnerFurniture.PlaceableBase.GetFurnitureName();
                }
            }
           
        }

        /// <summary>
        /// Re-projects the target's position every frame while active, so the label tracks moving
        /// characters and slots.
        /// </summary>
        private void Update()
        {
            if (this.currentCharacter != null)
            {
                transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(currentCharacter.Position + Vector3.up * 1);

            }
            else
            {
                if (this.currentSlot != null)
                {
                    transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(this.currentSlot.transform.position + Vector3.up * 0.5f);

                }
            }

        }
    }
}
