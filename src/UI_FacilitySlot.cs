/*
 * Shows the facility assigned to a slot and lets the user pick another one from a pop-up select
 * box. The owner supplies a list-filling callback and a change callback through SetCallback, then
 * calls SetData, which refills the cached facility list and the name label. Pressing the button
 * opens a FacilitySelectBox that reads the cached list, and a choice is forwarded to
 * OnFacilityChanged rather than stored. The box reference is static, so all slots share one box,
 * which is cleared when it closes, when any slot holding it is disabled, or through
 * CloseSelectBox.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using Zennerix.CommonUI;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ProjectSchoolNs;

public class UI_FacilitySlot : MonoBehaviour
{
    /// <summary>
    /// Because this is static, every slot instance shares it, and opening, closing or disabling any
    /// slot acts on the same box.
    /// </summary>
    static FacilitySelectBox facilitySelectBox;
    public TextMeshProUGUI facilityName;
    public Button facilitySelectBtn;

    [SerializeField, HideInInspector]
    I18nText selectBoxTitleI18n = new I18nText("选择设施", "选择设施");

    [UIPrefabAsset(typeof(FacilitySelectBox))]
    [SerializeField]
    string selectBoxPath;

    [NonSerialized]
    Action<List<MapFacility>> getFacilityList;

    [NonSerialized]
    MapFacility facility;

    [NonSerialized]
    public Action<MapFacility> OnFacilityChanged;

    [NonSerialized]
    public Action OnOpenSelectList;

    [NonSerialized]
    public Func<MapFacility, string> OnGetFacilityName;

    [NonSerialized]
    public Action<FacilityCard, MapFacility> OnSetData;

    /// <summary>
    /// A reused list that GetMapFacilities hands to the select box, so the box sees whatever the
    /// last SetData loaded.
    /// </summary>
    List<MapFacility> mapFacilities;

    private void Awake()
    {
        facilitySelectBtn.onClick.AddListener(OpenSelectList);
    }

    public void CloseSelectBox()
    {
        if (facilitySelectBox)
        {
            facilitySelectBox.Close();
            facilitySelectBox = null;
        }
    }

    private void OnEnable()
    {
        if (facilitySelectBox)
        {
            facilitySelectBox.OnSelectMapFacilities -= OnSelectMapFacilities;
        }
    }

    private void OnDisable()
    {
        if (!facilitySelectBox) return;

        // Unhooking and closing the shared box here also closes it for any other slot that opened
        // it.
        facilitySelectBox.OnSelectMapFacilities -= OnSelectMapFacilities;

        facilitySelectBox.Close();
        facilitySelectBox = null;
    }

    public void SetData(MapFacility facility)
    {
        this.facility = facility;

        RefreshCache();

        facilityName.text = GetFacilityName();
    }

    public void SetCallback(Action<List<MapFacility>> facilityList, Action<MapFacility> onMapFacilityChanged)
    {
        getFacilityList = facilityList;
        OnFacilityChanged = onMapFacilityChanged;
    }

    void RefreshCache()
    {
        if (mapFacilities == null)
        {
            mapFacilities = new List<MapFacility>();
        }

        // Clearing first means the callback only appends, so the list holds the results of the
        // latest call alone.
        mapFacilities.Clear();
        getFacilityList.Invoke(mapFacilities);
    }

    /// <summary>
    /// Nullable so the first SetSlotState always applies, while a repeat of the current state is
    /// skipped.
    /// </summary>
    private SelectSlotState? oldState = null;
    public void SetSlotState(SelectSlotState state)
    {
        if (oldState == state) return;
        oldState = state;
        switch (state)
        {
            case SelectSlotState.Normal:
                if (facilitySelectBtn)
                {
                    var colorBlock = facilitySelectBtn.colors;
                    colorBlock.normalColor = ColorPlatteUtil.GlobalTable.ModuleBG;
                    facilitySelectBtn.colors = colorBlock;
                    // Toggling enabled makes the Selectable reapply its color transition, so the
                    // new normal color shows now rather than at the next pointer event.
                    facilitySelectBtn.enabled = false;
                    facilitySelectBtn.enabled = true;
                }
                break;
            case SelectSlotState.Warnning:
                if (facilitySelectBtn)
                {
                    var colorBlock = facilitySelectBtn.colors;
                    colorBlock.normalColor = ColorPlatteUtil.GlobalTable.KeyColorImage_notgood;
                    facilitySelectBtn.colors = colorBlock;
                    facilitySelectBtn.enabled = false;
                    facilitySelectBtn.enabled = true;
                }
                break;
            case SelectSlotState.Error:
                if (facilitySelectBtn)
                {
                    var colorBlock = facilitySelectBtn.colors;
                    colorBlock.normalColor = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
                    facilitySelectBtn.colors = colorBlock;
                    facilitySelectBtn.enabled = false;
                    facilitySelectBtn.enabled = true;
                }
                break;
            default:
                break;
        }
    }

    string GetFacilityName()
    {
        if (OnGetFacilityName != null)
        {
            return OnGetFacilityName(facility);
        }

        // Order of lookup: the custom name callback, then the facility's own name, then the
        // localized unassigned text when the facility is null.
        return facility?.FacilityName ?? Framework.I18nMgr.GetText("未分配");
    }

    void OpenSelectList()
    {
        // The owner is notified before the box is created or refreshed.
        OnOpenSelectList?.Invoke();

        // A slot with no live entry in SelectBoxBase.boxDic gets a new box; otherwise its existing
        // box only reloads its data.
        if (!SelectBoxBase.boxDic.ContainsKey(this) || SelectBoxBase.boxDic[this] == null)
        {
            if (string.IsNullOrEmpty(selectBoxPath))
            {
                selectBoxPath = "FacilitySelectBox";
            }

            facilitySelectBox = ObjectTable.GetUIDataInstanceComponment<FacilitySelectBox>(selectBoxPath, UILayer.TopUI);

            facilitySelectBox.OnSetData = OnSetData;

            facilitySelectBox.SetData(this, GetMapFacilities, selectBoxTitleI18n.GetText());
            facilitySelectBox.GetComponent<AdaptiveRectTransform>().SetTargetByDefault(transform as RectTransform);
            facilitySelectBox.OnSelectMapFacilities += OnSelectMapFacilities;
            if (facilitySelectBox.OnClose == null)
                facilitySelectBox.OnClose = new UnityEvent();
            // Removing before adding keeps RemoveSelectBoxPanel registered once, even if the box
            // instance is reused.
            facilitySelectBox.OnClose.RemoveListener(RemoveSelectBoxPanel);
            facilitySelectBox.OnClose.AddListener(RemoveSelectBoxPanel);
            facilitySelectBox.OpenPanel();
        }
        else
        {
            SelectBoxBase.boxDic[this].RefreshData();
        }

    }

    /// <summary>
    /// Static because it clears the shared static reference when the box closes.
    /// </summary>
    static void RemoveSelectBoxPanel()
    {
        facilitySelectBox = null;
    }

    void OnSelectMapFacilities(List<MapFacility> obj)
    {
        // Only the first selected facility is used; an empty selection changes nothing but still
        // refreshes the box.
        if (obj.Count > 0)
        {
            PutFacility(obj[0]);
        }

        if (SelectBoxBase.boxDic.TryGetValue(this, out var box) && box)
        {
            box.RefreshData();
        }
    }

    void PutFacility(MapFacility mapFacility)
    {
        // Only notifies the owner; this slot's facility and label stay as they were until SetData
        // runs again.
        OnFacilityChanged?.Invoke(mapFacility);
    }

    List<MapFacility> GetMapFacilities()
    {
        return mapFacilities;
    }

}
