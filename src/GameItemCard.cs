/*
 * Shows one game item as a selectable card with its name, icon, type badge, price and source mark,
 * and builds a hover tooltip for it. SetData fills every visual from the item's template and keeps
 * the item and the optional organization. The kept organization changes the displayed price
 * through its store module and is passed on when GetTipsData builds the tooltip. Selection shows
 * or hides a frame, and changes to Selectable show or hide a gray overlay. Clicks on a card that
 * is not selectable are dropped before the base class sees them.
 */
using Zennerix;
using Zennerix.CommonUI;
using Zennerix.GameItemSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 显示商店商品的
/// </summary>
public class GameItemCard : CommonUIElement, I_Tipsable
{
    [SerializeField] private Image iconImg;
    [SerializeField] private Image TypeImg;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI priceText;
    [SerializeField] private Image selectFrameImg;
    [SerializeField] private Image gray;
    [SerializeField] private GameObject priceRoot;
    [SerializeField] private Image sourcesMark;
    
    private GameItemInstance gameItem;
    private Organization organization;

    public bool Tipsable => true;

    public GameItemInstance GameItem => gameItem;

    public bool IsTipsDirty { get; set; }

    /// <summary>
    /// Both references are stored before the null check, so a null item clears the card's data
    /// while its text and sprites keep the values from the last call.
    /// </summary>
    public void SetData(GameItemInstance gameItem,Organization organization = null)
    {
        IsTipsDirty = true;
        this.organization = organization;
        this.gameItem = gameItem;

        if (gameItem == null)
        {
            return;
        }

        nameText.text = gameItem.template.GetName();
        iconImg.sprite = gameItem.template.Icon;
        if (gameItem.template.saleable)
        {
            TypeImg.sprite = SpriteTable.GetItemSaleTypeIcon(gameItem.template.type);
        }
        // An item that is both saleable and a manager function gets the manager icon because it is
        // assigned last; an item that is neither keeps whatever sprite TypeImg already had.
        if (gameItem.template.isManagerFunction)
        {
            TypeImg.sprite = GetManagementCoreIcon(gameItem.template);
        }
        
        if (priceText)
        {
            int price = gameItem.template.FinalSalesPrice;
            // With an organization that has a store module, the price is scaled and rounded up: a
            // sale price of 15 with a factor of 0.9 gives 13.5, shown as "￥14".
            if (organization && organization.TryGetModule<SchoolStoreModule>(out SchoolStoreModule schoolStoreModule))
            {
                price =
                    Mathf.CeilToInt(price * schoolStoreModule.finalPriceFactor);
            }
            priceText.text = "￥" + price.ToString();
        }

        priceRoot.SetActive(gameItem.template.saleable);

        sourcesMark.gameObject.SetActive(false);
        sourcesMark.gameObject.SetActive(gameItem.template.sources != null);
        if (gameItem.template.sources != null)
        {
            sourcesMark.sprite = gameItem.template.sources.GetIcon;
        }
        
    }

    /// <summary>
    /// Only the first manager-function template is used; the result is null for items that are not
    /// manager functions, for an empty template array or for a null first entry.
    /// </summary>
    private Sprite GetManagementCoreIcon(GameItem curGameItem)
    {
        if (curGameItem != null && curGameItem.isManagerFunction && curGameItem.ManagerFunctionTempletes.Length > 0 && curGameItem.ManagerFunctionTempletes[0] != null)
        {
            return curGameItem.ManagerFunctionTempletes[0].icon;
        }

        return null;
    }

    public override GameObject GetUIPanel()
    {
        return gameObject;
    }

    public override object GetDataObject()
    {
        return gameItem;
    }

    public override void OnSelect()
    {
        base.OnSelect();
        // Manager-function items never show the selection frame, although the base selection still
        // happens.
        if (selectFrameImg && !gameItem.template.isManagerFunction)
        {
            selectFrameImg.gameObject.SetActive(true);
        }
    }

    public override void OnDeSelect()
    {
        base.OnDeSelect();
        if (selectFrameImg)
        {
            selectFrameImg.gameObject.SetActive(false);
        }
    }

    public override void OnSelectableChanged()
    {
        base.OnSelectableChanged();
        if (gray)
        {
            gray.enabled = !Selectable;
        }
    }
    

    public override void OnPointerClick(PointerEventData eventData)
    {
        // Returning here keeps non-selectable cards out of the base click handling, so they cannot
        // be selected by clicking.
        if (!Selectable)
        {
            return;
        }

        base.OnPointerClick(eventData);
    }
    
    /// <summary>
    /// Each call creates a new tooltip instance and gives it the same item and organization that
    /// SetData received; the caller removes it through DestoryTipsData.
    /// </summary>
    public GameObject GetTipsData()
    {
        GameObject tipsObj = ObjectTable.GetUIDataInstance("GameItemCardTips", UILayer.MiddleUI);
        tipsObj.GetComponent<GameItemCardTips>().SetData(GameItem,organization);
        return tipsObj;
    }

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }
}
