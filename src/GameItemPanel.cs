/*
 * Lists GameItemInstance entries as a table of GameItemCard rows and reports the selected items.
 * SetData takes a supplier delegate, reads the rows from it, writes the title and registers the
 * count, build and destroy callbacks with the base table, along with the drag callbacks. Each row
 * index builds one card from the Block prefab. When the selection changes, the items of the
 * selected cards are gathered into one reused list and passed to OnSelectGameItems.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs;
using Zennerix;
using Zennerix.CommonUI;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;

/// <summary>
/// 用来显示所有游戏中的物品的
/// </summary>
public class GameItemPanel : CommonTableBoxV2
{
    [Header("GameItemPanel")]
    [SerializeField] private TextMeshProUGUI title;
    private string titleText;
    /// <summary>
    /// Handlers get the same cache list every time, and its contents are replaced on the next
    /// selection change, so a handler that keeps the items must copy them.
    /// </summary>
    [NonSerialized] public Action<List<GameItemInstance>> OnSelectGameItems;
    /// <summary>
    /// When set, this callback takes over card setup entirely and the default SetData(item, null)
    /// call is skipped.
    /// </summary>
    [NonSerialized] public Action<GameItemCard,GameItemInstance> OnSetData;

    [UIPrefabAsset(typeof(GameItemCard))]
    public string Block;

    private List<GameItemInstance> gameItems = new List<GameItemInstance>();

    private List<GameItemInstance> cache = new List<GameItemInstance>();

    private Func<List<GameItemInstance>> getGameItems;
    /// <summary>
    /// 是否在标头显示物品的数量
    /// </summary>
    private bool showCountinTitle;

    private void Awake()
    {
       
        onSelectElementChanged += OnSelectElementChanged;
    }

    /// <summary>
    /// Elements that are not GameItemCard, or cards without an item, are left out of the reported
    /// list.
    /// </summary>
    private void OnSelectElementChanged(List<ICommonUIElement> obj)
    {
        cache.Clear();
        for (int i = 0; i < obj.Count; i++)
        {
            GameItemCard card = obj[i] as GameItemCard;
            if (card != null && card.GameItem != null)
            {
                cache.Add(card.GameItem);
            }

        }
        OnSelectGameItems?.Invoke(cache);
    }

    /// <summary>
    /// The supplier is called once here to get the rows and again in SetTitle for the count, so
    /// both come from the same source at the time of the call.
    /// </summary>
    public void SetData(Func<List<GameItemInstance>> getGameItems,string titleText)
    {
        this.getGameItems = getGameItems;
        gameItems = getGameItems();
        this.titleText = titleText;
        SetTitle();
        SetData(GetTotalElementCount, OnBuildGroupElement, OnDestoryElement);
        showBroadcastWhenCanNotPut = true;
        onBuildDragElement = OnBuildDragElement;
        getDrageElementRoot = GetDrageElementRoot;
    }

    private void OnDestoryElement(ICommonUIElement elemen)
    {
        if (elemen is Component component)
        {
            Helpers.DestroySelf(component.gameObject);
        }
    }

    /// <summary>
    /// The index refers to the gameItems list read in SetData, whose count GetTotalElementCount
    /// reports to the table.
    /// </summary>
    private CommonUIElement OnBuildGroupElement(int arg)
    {
        GameItemCard card = ObjectTable.GetUIDataInstanceComponment<GameItemCard>(Block, UILayer.MiddleUI);
        if (OnSetData!=null)
        {
            OnSetData(card,gameItems[arg]);
        }
        else
        {
            card.SetData(gameItems[arg], null);
        }
        return card;
    }

    private int GetTotalElementCount()
    {
        return gameItems.Count;
    }

    /// <summary>
    /// An empty title leaves the label unchanged. With a count shown, a title "背包" with 3 items and
    /// a maximum of 10 becomes "背包(3/10)", or "背包(3)" when no maximum delegate is set.
    /// </summary>
    private void SetTitle()
    {
        if (!string.IsNullOrEmpty(titleText))
        {
            title.text = titleText;
            if (!showCountinTitle)
            {
                return;
            }
            if (getMaxCount == null)
            {
                title.text += string.Format("({0})", getGameItems().Count);
            }
            else
            {
                title.text += string.Format("({0}/{1})", getGameItems().Count, getMaxCount());
            }
            
        }
    }

    /// <summary>
    /// The drag preview is a separate card from the "GameItemCard_Common" prefab with no
    /// organization, so no store price factor applies; elements whose data is not an item get no
    /// preview.
    /// </summary>
    private CommonUIElement OnBuildDragElement(ICommonUIElement arg)
    {
        object data = arg.GetDataObject();
        if (data is GameItemInstance)
        {
            GameItemCard card = ObjectTable.GetUIDataInstanceComponment<GameItemCard>("GameItemCard_Common", UILayer.MiddleUI);
            card.SetData(data as GameItemInstance,null);
            return card;
        }
        return null;
    }

    public void ClosePanel()
    {
        Destroy(gameObject);
    }

    private GameObject GetDrageElementRoot()
    {
        return ObjectTable.GetUIDataInstance("GameItemCardSmallDragRoot", UILayer.MiddleUI);
    }
}
