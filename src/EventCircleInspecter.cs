/*
 * Shows one event instance in an inspector panel: name, description, icon, any custom inspector UI
 * supplied by its property values, and a character group block for each actor that has characters.
 * SetData rebuilds everything under participantRoot on each call, and SetTarget and both Refresh
 * overloads route back into it. The close button forwards to whatever callback SetCloseCallback
 * installed. A pooled list is borrowed on first use and returned when the object is destroyed.
 */
using System;
using System.Collections.Generic;
using ActorFinder;
using EventCircle;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Pool;
using UnityEngine.UI;
using CydaLin;

public class EventCircleInspecter : MonoBehaviour, IObjectInspector
{
    public GameObject        topInfo;
    [SerializeField]private TextMeshProUGUI   EventCircleName;
    [SerializeField]private TextMeshProUGUI   description;
    [SerializeField]private Image             icon;
    [SerializeField]private RectTransform     participantRoot;
    public Button             Close_btn;
    
    private Action onClickClose;

    EventCircleInstanceV2 data;
    
    List<CharacterEntity> templist;
    
    void Awake()
    {
        if (Close_btn)
        {
            Close_btn.onClick.AddListener(OnClickClose);
        }
    }

    private void OnClickClose()
    {
        onClickClose?.Invoke();
    }

    void IObjectInspector.SetCloseCallback(Action onClickClose)
    {
        this.onClickClose = onClickClose;
        if (Close_btn)
        {
            // The button stays disabled while no close callback is set.
            Close_btn.interactable = onClickClose != null;
        }
    } 

   


    public void SetData(EventCircleInstanceV2 data)
    {
        if (templist == null)
        {
            templist = CollectionPool<List<CharacterEntity>, CharacterEntity>.Get();
        }
        this.data = data;
        // Clears the previous content first. With null data the root stays empty, while the texts
        // and icon keep their earlier values.
        CydaLin.Kit.DestoryAllChild(participantRoot);
        if(data == null)
            return;
        
        topInfo.SetActive(!data.hideTopInfo);
       
        foreach (var propertyObject in data.porperty.Values)
        {
            if (propertyObject.value is I_CustomInspectorProvider provider)
            {
                var inspector = provider.GetInspector();
                if (inspector)
                {
                    inspector.transform.SetParent(participantRoot, false);
                    inspector.transform.localScale = Vector3.one;
                }
            }
        }
        
        EventCircleName.text = data.GetName();
        description.text = data.GetDescription();
        icon.sprite = SpriteTable.GetSprite(data.InspectorIcon);
        
        
        if (!data.hideActorInspectorShow)
        {
            foreach (Actor actor in data.Actors)
            {
                // Actors with no agent characters get no block.
                if (actor.agentCharacterList.Count > 0)
                {
                    var uiGO = ObjectTable.GetUIDataInstance("CharacterGroupBlock", UILayer.MiddleUI);
                    // Each call of this provider clears and refills one shared list, so a list
                    // returned earlier is overwritten by the next call, for this actor and for
                    // every other actor.
                    uiGO.GetComponent<CharacterGroupUI>().SetData(() =>
                        {
                            templist.Clear();
                            foreach (var VARIABLE in actor.agentCharacterList.Keys)
                            {
                                templist.Add(VARIABLE);
                            }
                            return templist;
                        } ,
                        Framework.I18nMgr.GetText((LocalizedString)actor.actornNameI18n,actor.actornName));
                    uiGO.transform.SetParent(participantRoot);
                    uiGO.transform.localScale = Vector3.one;
                }
            }
        }
    }

    public void OnShow()
    {
    }

    public void OnHide()
    {
    }

    public void SetTarget(object target)
    {
        SetData(target as EventCircleInstanceV2);
    }

    private void Refresh()
    {
        SetData(data);
    }

    void OnDestroy()
    {
        if (templist != null)
        {
            // Returns the borrowed list to the pool and drops the reference so it is not used
            // afterwards.
            CollectionPool<List<CharacterEntity>, CharacterEntity>.Release(templist);
            templist = null;
        }
    }

    public void Refresh(EventCircleInstanceV2 ec)
    {
        // Rebuilds only when the given instance is the one currently shown.
        if (ec == data)
            Refresh();
    }
}
