/*
 * Inspector panel for a selected ProcedureStructure; SetTarget and SetData fill in the name,
 * description and icon from the structure's style. Its buttons call the structure's Focus, close
 * through a callback supplied by the caller, and step to the previous or next structure of the
 * same style. They also start placing another structure of the same style, or remove this one
 * after confirmation with a partial refund. Awake wires the optional buttons only when they are
 * assigned.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using Zennerix.Map;
using Zennerix.Map.Object;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System;
using System.Collections.Generic;
using ProjectSchoolNs;
using UnityExtensions;

public class StructureInspecter : UIPanelBase, IObjectInspector
{
    public TextMeshProUGUI FurnitureNameTex;
    public TextMeshProUGUI FurnitureInfoTex;
    public TextMeshProUGUI FurnitureOwner;
    public Image FurnitureIcon;

    SimpleElementContainer<SimpleContentUI> elementContainer;
    
    [SerializeField] Button editBtn;
    [SerializeField] Button sellBtn;
    [SerializeField] Button Focous_btn;
    public Button Close_btn;
    Action onClickClose;

    private Dictionary<Type, FurnitureBehaviourUI> furnitureWidgetTemp;

    ProcedureStructure currentProcedureStructure;
    
    [SerializeField] Button lastCharacter = null;
    [SerializeField] Button nextCharacter = null;
    
    private void Awake()
    {
        if (Focous_btn)
        {
            Focous_btn.onClick.RemoveAllListeners();
            Focous_btn.onClick.AddListener(Focous);
        }
        
        if (Close_btn)
        {
            Close_btn.onClick.AddListener(OnClickClose);
        }
        if (this.furnitureWidgetTemp == null)
        {
            this.furnitureWidgetTemp = new Dictionary<Type, FurnitureBehaviourUI>(); 
        }
        
        if (lastCharacter)
        {
            lastCharacter.onClick.AddListener(ChangeLastCharacter);
        }
        if (nextCharacter)
        {
            nextCharacter.onClick.AddListener(ChangeNextCharacter);
        }
        
        editBtn.onClick.AddListener(Edit);
        sellBtn.onClick.AddListener(Sell);
    }
    
    void Sell()
    {
        // The structure's name is formatted into the localized confirmation text.
        var desc = Framework.I18nMgr.GetFormartText("拆除家具描述", "你确定要拆除<color=#BE3C00>{0}</color>么，将退还部分建造费用", currentProcedureStructure.GetName());
        CommonMessageBox.NewBox(Framework.I18nMgr.GetText("家具将被拆除"),desc, "removeIcon",new[]
        {
            CommonButton.NewConfirmConfigNegative(()=>
            {
                // The refund is the style's sell price times the number of occupied cells; for
                // example, 30 per cell over 4 cells gives 120.
                int Money = currentProcedureStructure.style.GetSellPrice()*currentProcedureStructure.Occupy.Count;
                Module<SchoolModule>.Instance.AddMoney(Money, MoneyUseType.Build);
                // Bounds and center are recalculated before Delete, so the money icon is placed at
                // the structure's current center.
                currentProcedureStructure.CalculationBoundAndCenter(); //更新结构 边界和中心坐标
                SceneIconElementGroup.CreateIconCount("money",Money,new Vector3Agent(TiledMapTransfrom.GridPosToworldPos(currentProcedureStructure.GetCenter())), null, ColorPlatteUtil.GetColorByMoneyCount);
                Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.buildingBuilder.Audio_OnRemoveBuilding);
                currentProcedureStructure.Delete();
            }),

            CommonButton.NewCancelConfig()
        },false,()=>
        {
            // Runs when the box closes, and re-enables the sell button if it still exists.
            if (sellBtn)
            {
                sellBtn.interactable = true;
            }
        });
    }
    
    void Edit()
    {
        // Starts placing a new structure of the same style; the selected structure itself is left
        // unchanged.
        GlobalToolsModule.structureBuilder.StartAdd(currentProcedureStructure.style);
        UI_BuildMode_BridgePanel.instance.TryOpen();
    }
    
    /// <summary>
    /// Reused across clicks; it is rebuilt each time from every structure whose style matches the
    /// current one, in structureList order.
    /// </summary>
    List<ProcedureStructure> typeList=new List<ProcedureStructure>();
    private void ChangeLastCharacter()
    {
        typeList.Clear();
        foreach (var tempCharacter in Module<MapModule>.Instance.ProcedureStructureSubModule.structureList)
        {
            if (tempCharacter.style == currentProcedureStructure.style)
            {
                typeList.Add(tempCharacter);
            }
        }

        if (typeList.Count == 0)
        {
            return;
        }

        // Stepping back wraps around: with 3 matches and the current one at index 0, the previous
        // one is at index 2. If the current structure is not in the list, IndexOf gives -1, which
        // also wraps to the last entry.
        var index = typeList.IndexOf(currentProcedureStructure);
        index--;
        if (index < 0)
        {
            index = typeList.Count - 1;
        }

        var character = typeList[index];
        
        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(character);
        character.Focus();
    }
    
    private void ChangeNextCharacter()
    {
        typeList.Clear();
        foreach (var tempCharacter in Module<MapModule>.Instance.ProcedureStructureSubModule.structureList)
        {
            if (tempCharacter.style == currentProcedureStructure.style)
            {
                typeList.Add(tempCharacter);
            }
        }

        if (typeList.Count == 0)
        {
            return;
        }

        var index = typeList.IndexOf(currentProcedureStructure);
        // Stepping forward from the last index, 2 of 3, wraps to 0; a current structure missing
        // from the list gives -1 + 1, so index 0 is picked.
        index++;
        if (index >= typeList.Count)
        {
            index = 0;
        }

        var character = typeList[index];
        
        Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(character);
        character.Focus();
    }

    private void OnClickClose()
    {
        this.onClickClose?.Invoke();
    }
    
    void IObjectInspector.SetCloseCallback(Action onClickClose)
    {
        this.onClickClose = onClickClose;
        if (Close_btn)
        {
            // Without a callback the close button is disabled.
            Close_btn.interactable = onClickClose is not null;
        }
    }

    public void SetData(ProcedureStructure structure)
    {
        this.currentProcedureStructure = structure;
        var style = structure.style;
        FurnitureNameTex.text = style.nameI18n.GetText();
        FurnitureInfoTex.text = style.descriptionI18n.GetText();
        FurnitureIcon.sprite = style.icon;
    }

    public void OnShow()
    {
    }

    public void OnHide()
    {
    }
    public void SetTarget(object target)
    {
        // Any other target passes null to SetData, which reads structure.style, so the target must
        // be a ProcedureStructure.
        ProcedureStructure procedureStructure = null;
        if (target is ProcedureStructure structure)
        {
            procedureStructure = structure;
        }
        SetData(procedureStructure);

        // The owner text is always set to the localized placeholder for having no owner.
        FurnitureOwner.text = Framework.I18nMgr.GetText("无所属");
    }
    private void Focous()
    {
        currentProcedureStructure.Focus();
    }
}
