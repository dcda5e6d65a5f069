/*
 * Pops up a GameItemPanel for picking one game item, in either store mode or management mode. In
 * store mode a card can be selected when the school store module can sell its template; in
 * management mode, when the management widget accepts it. Each SetData overload installs the card
 * setup and selectability callbacks, stores the context, registers the box in boxDic under the
 * target and rebuilds the panel. Selections from the panel are forwarded to OnSelectGameItems. A
 * left click outside the box's rectangle closes it, destroying the object and removing the boxDic
 * entry.
 */
using System;
using System.Collections.Generic;
using Zennerix.CommonUI;
using FrameworkNs;
using Zennerix;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;


public class GameItemSelectBox : SelectBoxBase
{
    [Header("GameItemSelectBox")]
    [SerializeField] private GameItemPanel panel;
    [SerializeField] private RectTransform rect;
    [NonSerialized]public Action<List<GameItemInstance>> OnSelectGameItems;
    [NonSerialized]public Action<GameItemCard, GameItemInstance> OnSetData;
    private Func<List<GameItemInstance>> getGameItems;
    private string titleText;
    private object target;


    private SchoolStoreModule schoolStoreModule=null;
    private ManagementWidget managementWidget=null;
    void Awake()
    {
        // The panel is rebuilt when a drag ends, so the rows match the supplier again.
        panel.onElementEndDrag += RefreshData;
        panel.OnSelectGameItems += OnSelectCharacterCall;
    }

    private void OnSelectCharacterCall(List<GameItemInstance> obj)
    {
        OnSelectGameItems?.Invoke(obj);
    }

    /// <summary>
    /// The callbacks and context must be set before RefreshData, because building the cards calls
    /// InternalSetData and the selectability check.
    /// </summary>
    public void SetData(object target,
        Func<List<GameItemInstance>> getGameItems,
        string titleText = null,
        SchoolStoreModule schoolStoreModule=null)
    {
        panel.OnSetData = InternalSetData;
        panel.GetSelectable = InternalGetStoreItemSelectable;
        this.target = target;
        this.getGameItems = getGameItems;
        this.titleText = titleText;
        this.schoolStoreModule = schoolStoreModule;
        boxDic.Add(target,this);
        RefreshData();
    }
    
    public void SetData(object target,
        Func<List<GameItemInstance>> getGameItems,
        string titleText = null,
        ManagementWidget managementWidget = null)
    {
        panel.OnSetData = InternalSetData;
        panel.GetSelectable = InternalGetManagementItemSelectable;
        this.target = target;
        this.getGameItems = getGameItems;
        this.titleText = titleText;
        this.managementWidget = managementWidget;
        boxDic.Add(target,this);
        RefreshData();
    }

    /// <summary>
    /// Elements that are not cards count as selectable; store mode needs the schoolStoreModule
    /// passed to SetData to decide for real cards.
    /// </summary>
    private bool InternalGetStoreItemSelectable(ICommonUIElement arg)
    {
        GameItemCard card = arg as GameItemCard;

        if (card == null)
        {
            return true;
        }

        return schoolStoreModule.CanSell(card.GameItem.template);
    }
    
    

    private bool InternalGetManagementItemSelectable(ICommonUIElement arg)
    {
        GameItemCard card = arg as GameItemCard;

        if (card == null)
        {
            return true;
        }

        return managementWidget.CheckItemCanSet(card.GameItem.template);
    }

    private void InternalSetData(GameItemCard arg1, GameItemInstance arg2)
    {
        GameItemCard card = arg1;
        GameItemInstance gameItemInstance = arg2;

        // The store module's organization is used first and the management widget's second; with
        // neither, the card gets no organization and shows the unscaled price.
        card.SetData(gameItemInstance, schoolStoreModule?.organization ?? managementWidget?.organization);
        
        OnSetData?.Invoke(arg1, arg2);
    }

    /// <summary>
    /// Each refresh calls the panel's SetData again, which re-reads the items and rewrites the
    /// title, and then forces single selection before rebuilding the table.
    /// </summary>
    public override void RefreshData()
    {
        panel.SetData( getGameItems, titleText);
        panel.tableSelectType = CommonTableBoxV2.TableSelectType.SingleSelect;
        panel.RefreshTable();
    }

    /// <summary>
    /// A box that is already open returns at once, so a second call neither reopens nor rebuilds
    /// it.
    /// </summary>
    public override void OpenPanel()
    {
        if (isOpen)
        {
            return;
        }
        base.OpenPanel();

        panel.RefreshTable();
    }

    /// <summary>
    /// The mouse position is moved into the box's local space and tested against its rect, so a
    /// left click inside keeps the box open and any click outside closes it.
    /// </summary>
    private void Update()
    {
        if (Module<InputModule>.Instance.LeftButtonDown)
        {
            if (rect==null)
            {
                rect = GetComponent<RectTransform>();
            }
            Vector2 t = rect.worldToLocalMatrix.MultiplyPoint(Module<InputModule>.Instance.MousePosition);
            if (!rect.rect.Contains(t))
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Close closes the panel and destroys the object, then removes the target's entry from boxDic.
    /// </summary>
    public override void Close()
    {
        ClosePanel();
        Helpers.DestroySelf(gameObject);
        boxDic.Remove(target);
    }
}
