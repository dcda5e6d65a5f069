/*
 * A screen-space marker that follows a character and map-selects it when clicked. Update places it
 * 2.2 world units above the character each frame and hides its icon while that character is the
 * current map selection.
 */
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using UnityEngine;
using UnityEngine.UI;

public class CharacterMark : MonoBehaviour
{
    public Button MarkButton;
    private CharacterEntity currentCharacter;
    public Image icon;

    private void OnEnable()
    {
        // Removing the listener before adding it keeps repeated enables from registering the
        // handler twice.
        MarkButton.onClick.RemoveListener(OnMarkButtonClick);
        MarkButton.onClick.AddListener(OnMarkButtonClick);
    }

    public void SetData(CharacterEntity item)
    {
        currentCharacter = item;
        // Reparenting to the bubble root puts the marker in the shared overlay layer.
        transform.SetParent(UI_Main.Instance.BubbleUIRoot);
    }

    private void OnMarkButtonClick()
    {
        Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(currentCharacter);
    }

    private void Update()
    {
        if (currentCharacter == null) return;
        transform.position = PixelPerfactHelper.WorldPosToRealScreenPos(currentCharacter.Position + Vector3.up * 2.2f);
        icon.enabled = Module<MapModule>.Instance.MapSelecterSubModule.selectTarget != currentCharacter;
    }
}
