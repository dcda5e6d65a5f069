/*
 * Shows the selected Building in an inspector panel. SetTarget puts the building's name,
 * description and build tool panel on screen, and passes the building to the environment widget
 * and every child data widget. Awake has to run first because it collects those widgets and wires
 * the buttons. Renaming swaps the common title group for the rename group and writes a confirmed
 * name into customName. The previous and next buttons step through the map's buildings with
 * wrap-around unless the inspector panel is locked, and OnHide clears the building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix;
using Zennerix.Map.Object;
using ProjectSchoolNs.FocusNs;
using FrameworkNs;

using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BuildingInspector : MonoBehaviour, IObjectInspector
{
    [SerializeField] private TextMeshProUGUI buildingNameTex;
    [SerializeField] private UI_AreaBuildToolPanel buildToolPanel;

    #region 重命名、聚焦、锁定相关代码

    public Button Focous_btn;
    public GameObject commonTitleGroup;
    public GameObject renameTitleGroup;
    public Button ReName_btn;
    public Button Close_btn;
    public RenameWidget RenameWidget;

    private Action onClickClose;

    #endregion

    private bool isRename;
    public Building building { get; private set; }

    [SerializeField]
    private Button lastCharacter;
    [SerializeField]
    private Button nextCharacter;
    
    
    [SerializeField]
    private OrganizationEnvironmentWidget environmentWidget;
    
    
    [SerializeField]
    private TMPro.TextMeshProUGUI descriptionTex;
    

    private IDataWidget<Building>[] buildingWidgets;

    /// <summary>
    /// 检视面板自己的方法
    /// 这个方法是必须使用的
    /// 因为面板不是自动创建的，是Set由其他方法一起提供资源调用的
    /// 所以要另开一个方法
    /// </summary>
    private void Awake()
    {
        // Passing true includes inactive children, so widgets on hidden parts still receive each
        // new building.
        buildingWidgets = GetComponentsInChildren<IDataWidget<Building>>(true);

        if (Focous_btn)
        {
            // The event is created if missing and cleared first, so Focous is its only listener
            // even if others were set up in the editor.
            Focous_btn.onClick ??= new Button.ButtonClickedEvent();
            Focous_btn.onClick.RemoveAllListeners();
            Focous_btn.onClick.AddListener(Focous);
        }

        if (Close_btn)
        {
            Close_btn.onClick.AddListener(OnClickClose);
        }

        if (ReName_btn && RenameWidget)
        {
            ReName_btn.onClick.AddListener(BeginRename);
            RenameWidget.OnApply += ApplyEditName;
            RenameWidget.OnCancel += CancelApplyName;
        }

        if (lastCharacter)
        {
            lastCharacter.onClick.AddListener(ChangeLastCharacter);
        }
        if (nextCharacter)
        {
            nextCharacter.onClick.AddListener(ChangeNextCharacter);
        }
    }

    /// <summary>
    /// Rebuilt from the dictionary on every click, so buildings added or removed in between are
    /// taken into account.
    /// </summary>
    private List<Building> buildingList = new();

    void ChangeLastCharacter()
    {
        if(ObjectInspectorPanel.Instance.Islock)return;
        buildingList = MapModule.Instance.BuildingSubModule.buildingDic.Values.ToList();
        if (buildingList.Count == 0)return;
        // A building not in the list gives -1, which becomes -2 and wraps to the last entry; from
        // the first entry, 0 becomes -1 and also wraps to the last.
        var index = buildingList.IndexOf(building);
        index--;
        if(index<0)index=buildingList.Count-1;
        // The scope stays alive until the method returns, so it covers both the selection and the
        // focus call.
        using var _ = new ObjectInspectorLockFocusScope();
        var data = buildingList[index];
        MapModule.Instance.MapSelecterSubModule.SelectObject(data);
        data.Focus(0.1f);
    }
    void ChangeNextCharacter()
    {
        if(ObjectInspectorPanel.Instance.Islock)return;
        buildingList = MapModule.Instance.BuildingSubModule.buildingDic.Values.ToList();
        if (buildingList.Count == 0)return;
        // A building not in the list gives -1, which becomes 0, the first entry; from the last
        // entry the index reaches Count and wraps to 0.
        var index = buildingList.IndexOf(building);
        index++;
        if(index>=buildingList.Count)index=0;
        using var _ = new ObjectInspectorLockFocusScope();
        var data = buildingList[index];
        MapModule.Instance.MapSelecterSubModule.SelectObject(data);
        data.Focus(0.1f);
    }
    
    /// <summary>
    /// 是面板必须要执行的回调
    /// </summary>
    private void OnClickClose() => onClickClose?.Invoke();

    public virtual void SetTarget(object target)
    {
        building = target as Building;

        buildingNameTex.text = building.BuildingName;

        buildToolPanel.SetBuilding(building);
        if (descriptionTex)
        {
            descriptionTex.text = BuildingStyleTable.globalConfig.ordinaryBuildingDescription.GetText();
        }
        #region 重命名相关

        // Resetting the title groups here closes a rename that was left open on the previous
        // building.
        if (ReName_btn)
            CancelApplyName(string.Empty);

        #endregion
        
        
        
        if (environmentWidget)
        {
            environmentWidget.UpdateInfo(building);
        }
        
        

        if (buildingWidgets != null)
        {
            foreach (var item in buildingWidgets)
            {
                item.SetData(building);
            }
        }
    }

    private void BeginRename()
    {
        // A second click while renaming is ignored, so the widget isn't restarted.
        if (isRename) return;
        isRename = true;
        renameTitleGroup.SetActive(true);
        commonTitleGroup.SetActive(false);
        RenameWidget.StartRename(building.BuildingName);
    }

    private void CancelApplyName(string text)
    {
        renameTitleGroup.SetActive(false);
        commonTitleGroup.SetActive(true);
        isRename = false;
    }
    private void ApplyEditName(string text)
    {
        building.customName = text;
        // The label is read back from BuildingName rather than set to the typed text.
        buildingNameTex.text = building.BuildingName;
        renameTitleGroup.SetActive(false);
        commonTitleGroup.SetActive(true);
        isRename = false;
    }

    void IObjectInspector.OnHide()
    {
        // With the building cleared, Focous does nothing until a new target is set.
        building = null;
    }

    void IObjectInspector.SetCloseCallback(Action onClickClose)
    {
        this.onClickClose = onClickClose;
        if (Close_btn)
            Close_btn.interactable = onClickClose != null;
    }

    void IObjectInspector.OnShow()
    {
    }
    private void Focous()
    {
        building?.Focus(0.1f);
    }
}
