/*
 * Shows a scrollable table of character cards under a group title, fed by a list-returning
 * delegate passed to SetData. OnEnable hands the table its callbacks: a count, a card builder and
 * a card destroyer. It also subscribes Refresh to the character-list and job-change events, which
 * OnDisable removes again. Each refresh makes the table ask for the count and build cards again. A
 * left click selects a character, and a second click within 0.2 seconds also focuses the camera on
 * it and sets it as the map selection.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CharacterGroupUI : SerializedMonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Called again on every count or build, so it must return the list in a stable order while the
    /// table is being built.
    /// </summary>
    public Func<List<CharacterEntity>> getCharacter;
    public CommonTableBoxV2 table;
    public TextMeshProUGUI title;

    public void SetData(Func<List<CharacterEntity>> getCharacter, string groupName)
    {
        this.getCharacter = getCharacter;
        title.text = groupName;
        // Refresh runs before the parent layout is marked, so the layout is rebuilt around the new
        // card count.
        Refresh();
        if (transform.parent != null)
        {
            LayoutRebuilder.MarkLayoutForRebuild(transform.parent as RectTransform);
        }
    }

    public int GetTotalElementCount()
    {
        // Returns 0 when no delegate is set or when it returns null, so an unconfigured group
        // shows an empty table.
        return getCharacter?.Invoke()?.Count ?? 0;
    }

    public ICommonUIElement OnBuildElement(int index)
    {
        var output = ObjectTable.GetUIDataInstance("CharacterCard_Student_Portrait_Small", UILayer.MiddleUI)
            .GetComponent<CharacterCardV2>();
        // The index is assumed to be below the count from GetTotalElementCount; the list is
        // fetched again here rather than cached.
        output.SetData(getCharacter.Invoke()[index]);
        return output;
    }

    public void OnDestoryElement(ICommonUIElement element)
    {
        Destroy(element.GetUIPanel());
    }

    public void OnRightClickTable(PointerEventData eventData)
    {
    }

    /// <summary>
    /// Unscaled time, so the double-click window still works when game time is paused or slowed.
    /// </summary>
    private float lastSelectTime;

    public void OnLeftClickCharacterElement(PointerEventData eventData, ICommonUIElement element)
    {
        var entity = (CharacterEntity)element.GetDataObject();
        if (entity != null)
        {
            // Example: clicks at 3.00 s and 3.15 s differ by 0.15, which is under 0.2, so the
            // second click focuses and map-selects; a single click only selects.
            if (Time.unscaledTime - lastSelectTime < 0.2f)
            {
                entity.Focus(0.1f);
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(entity);
            }

            entity.Select();
        }

        // Updated even when the clicked card has no entity, so any click restarts the double-click
        // window.
        lastSelectTime = Time.unscaledTime;
    }

    public void OnRightClickCharacterElement(PointerEventData eventData, ICommonUIElement element)
    {
    }
    


    private void OnEnable()
    {
        Module<CharacterModule>.Instance.onCharacterListChange += Refresh;
        Module<OrganizationModule>.Instance.OnJobChanged += Refresh;
        // Callbacks are assigned before any Refresh, so the table can query count and builder on
        // the first refresh.
        table.SetData(GetTotalElementCount, OnBuildElement, OnDestoryElement);
        table.getMaxCount = () => getCharacter.Invoke().Count;
        table.onRightClickSlot = OnRightClickCharacterElement;
        table.onLeftClickSlot = OnLeftClickCharacterElement;
        table.onRightClickTable = OnRightClickTable;
        if (getCharacter != null && getCharacter.Invoke() != null)
        {
            Refresh();
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            OnRightClickTable(eventData);
        }
    }

    private void OnDisable()
    {
        Module<CharacterModule>.Instance.onCharacterListChange -= Refresh;
        Module<OrganizationModule>.Instance.OnJobChanged -= Refresh;
    }


    private void Refresh()
    {
        table.RefreshTable();
    }
}
