/*
 * Shows a character's family circumstances, commuting type, pocket money and bag contents, and
 * lets a right click on a bag item confiscate it. SetData looks up the CharacterEntity by the
 * character's id, and Refresh reads everything from that entity. Bag items are grouped into the
 * itemStacks list, which the bag container reads back through GetCharacterBagItem. Container click
 * handlers are always removed before they are added, so repeated enables and refreshes leave one
 * subscription each.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.GameItemNs;
using Zennerix.GameItemSystem;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using TMPro;
using ProjectSchoolNs.InputNs;
using FrameworkNs;
using FMOD;
using FrameworkNs.PoolNs;
using Zennerix;
using Zennerix.CharacterSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class CharacterBagWidgetV2: UIInfoWidget<Character>
{
    public TextMeshProUGUI familyText;
    public TextMeshProUGUI commutingText;
    public TextMeshProUGUI pocketMoneyText;
    public Image familyIcon;
    public Image commutingIcon;
    public GameItemContainer studentBag;
    public GameObject nullObject;
    /// <summary>
    /// Set only in SetData, and Refresh dereferences it without a check.
    /// </summary>
    CharacterEntity curcharacter;
    public override void SetData(Character data)
    {
        // Wraps the data change in the disable and enable handlers, so the right-click handler is
        // detached while the data is swapped and attached again afterwards.
        OnDisable();
        base.SetData(data);
        
        curcharacter = ProjectSchoolNs.CharacterNs.CharacterModule.Instance.GetCharacterEntity(data.Id);
        // Icon and text change only when the commuting type has an entry; otherwise the previous
        // character's commuting display stays.
        if(ProjectSchoolNs.VehicleModule.Instance.commutingTypeDict.TryGetValue(data.CommutingType,out var config))
        {
            commutingIcon.sprite = config.icon;
            commutingText.text = config.text.GetText();
        }
        Refresh();
        OnEnable();
    }
    void OnEnable()
    {
        if (data != null)
        {
            Refresh();
        }
        if (studentBag != null)
        {
            studentBag.OnRightDelectClick -= OnRightClickBagElement;
            studentBag.OnRightDelectClick += OnRightClickBagElement;
            studentBag.OnLeftClick -= OnClickItemElement;
            studentBag.OnLeftClick += OnClickItemElement;
        }
    }
    void OnDisable()
    {
        // Only the right-click handler is removed here; the left-click handler stays attached.
        if (studentBag != null)
        {
            studentBag.OnRightDelectClick -= OnRightClickBagElement;
        }
        if (data != null)
        {
            Refresh();
        }
    }
    void Refresh()
    {
        // The five family levels map in order to sprite indices 0 to 4, e.g. Normal uses sprite 2;
        // any other value leaves text and icon as they were.
        switch (curcharacter.CharacterInfo.FamilyCircumstancesType)
        {
            case FamilyCircumstancesType.SuperPoor:
                familyText.text = FrameworkNs.Framework.I18nMgr.GetText("超级贫穷");
                familyIcon.sprite = SpriteTable.GetFamilySprite(0);
                break;
            case FamilyCircumstancesType.Poor:
                familyText.text = FrameworkNs.Framework.I18nMgr.GetText("贫穷");
                familyIcon.sprite = SpriteTable.GetFamilySprite(1);
                break;
            case FamilyCircumstancesType.Normal:
                familyText.text = FrameworkNs.Framework.I18nMgr.GetText("普通");
                familyIcon.sprite = SpriteTable.GetFamilySprite(2);
                break;
            case FamilyCircumstancesType.Rich:
                familyText.text = FrameworkNs.Framework.I18nMgr.GetText("富有");
                familyIcon.sprite = SpriteTable.GetFamilySprite(3);
                break;
            case FamilyCircumstancesType.SuperRich:
                familyText.text = FrameworkNs.Framework.I18nMgr.GetText("超级富有");
                familyIcon.sprite = SpriteTable.GetFamilySprite(4);
                break;
        }

        // The money value is shown after a yuan sign, e.g. 35 becomes "￥35".
        pocketMoneyText.text = "￥" + curcharacter.CharacterInfo.Money;
        // A null bag counts as an empty list, and the stacks are written into itemStacks, which
        // the container then reads.
        ProjectSchoolNs.GameItemNs.GameItemModule.Instance.RefreshItemStacks(curcharacter.BagItem ?? new List<GameItemInstance>(),itemStacks);
        studentBag.SetData(GetCharacterBagItem);
        studentBag.OnRightDelectClick -= OnRightClickBagElement;
        studentBag.OnRightDelectClick += OnRightClickBagElement;
        studentBag.OnLeftClick -= OnClickItemElement;
        studentBag.OnLeftClick += OnClickItemElement;
        studentBag.Refresh();
        // The empty-bag placeholder is shown when the bag is null or has no items.
        nullObject.SetActive((curcharacter.BagItem?.Count ?? 0) == 0);
    }
    private List<ItemStack> itemStacks = new List<ItemStack>();
    List<ItemStack> GetCharacterBagItem()
    {
        return itemStacks;
    }
    /// <summary>
    /// A right click confiscates every instance in the bag whose template id equals the clicked
    /// item's id, not just one stack. Matches are gathered in a pooled list before any Confiscate
    /// call, so whatever Confiscate does to BagItem happens outside its enumeration. The list goes
    /// back to the pool when the using block ends.
    /// </summary>
    public void OnRightClickBagElement((GameItem, Vector3) inputdata)
    {
        using (CollectionPool.Scope<List<GameItemInstance>> scope = CollectionPool.GetCollectionScope<List<GameItemInstance>>())
        {
            foreach (var item in curcharacter.BagItem)
            {
                if (item.template.Id == inputdata.Item1.Id)
                {
                    scope.Collection.Add(item);
                }
            }
            if (scope.HasItem)
            {
                foreach (GameItemInstance item in scope.Collection)
                {
                    curcharacter.Confiscate(item);
                }
                // The confiscated instances move into the school bag and a notification goes out,
                // then the character gets a behaviour group and the widget redraws.
                Module<SchoolBagModule>.Instance.AddItem(scope.Collection);
                Module<SchoolBagModule>.Instance.NotifyConfiscateItem(scope.Collection);
                curcharacter.AddBehaviourGroupById(5275069235454329385);
                Refresh();
            }
        }
    }
    void OnClickItemElement((GameItem, Vector3) inputdata)
    {

    }
}
