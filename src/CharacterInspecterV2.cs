/*
 * Inspects a character entity. SetTarget stores the entity and shows or hides the paging panel's
 * tabs by the character's job type. It then hands the character info to every child data widget
 * and the entity to the communicate panel. The pages open on OnShow and close when this component
 * is disabled. The close button forwards to a callback supplied by the owning panel.
 */
using System;
using System.Collections.Generic;
using Zennerix.CharacterSystem;
using Zennerix.CommonUI;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

public class CharacterInspecterV2 : MonoBehaviour, IObjectInspector
{
    public CharacterEntity data;

    #region Module相关代码

    private List<IDataWidget<Character>> modules;

    /// <summary>
    /// Collected on first access, inactive children included, and then cached, so widgets added to
    /// the hierarchy later are not picked up.
    /// </summary>
    public List<IDataWidget<Character>> Modules
    {
        get
        {
            if (modules == null)
            {
                modules = new ();
                modules.AddRange(
                    GetComponentsInChildren<IDataWidget<Character>>(true)
                    );
            }

            return modules;
        }
    }
    #endregion

    public CommonPagePanelV2 PagePanel;
    public CharacteCommunicatePanel characteCommunicatePanel;

    #region 检视面板自己的方法

    /// <summary>
    /// 这个方法是必须使用的
    /// 因为面板不是自动创建的，是Set由其他方法一起提供资源调用的
    /// 所以要另开一个方法
    /// </summary>
    private void Awake()
    {
        if (Close_btn)
        {
            Close_btn.onClick.AddListener(OnClickClose);
        }
    }

    /// <summary>
    /// 是面板必须要执行的回调
    /// </summary>
    private void OnClickClose() => onClickClose?.Invoke();

    public Button Close_btn;
    private Action onClickClose;

    /// <summary>
    /// 面板提供的方法，这时面板产生的回调
    /// ObjectInspectorPanel.ClickChildHandler
    /// </summary>
    void IObjectInspector.SetCloseCallback(Action onClickClose)
    {
        this.onClickClose = onClickClose;
        if (Close_btn)
            Close_btn.interactable = onClickClose != null;
    }
    public void OnShow()
    {
        PagePanel.OpenPanel();
    }

    public void OnHide()
    {
    }

    #endregion

    #region 业务逻辑

    public void SetTarget(object target)
    {
        data = target as CharacterEntity;
        RefreshPage();
        Refresh();
    }

    /// <summary>
    /// Closing on disable pairs with OpenPanel in OnShow, so the pages are opened again each time
    /// the inspector is shown.
    /// </summary>
    private void OnDisable()
    {
        PagePanel.ClosePanel();
    }

    private void RefreshPage()
    {
        // The info page is always visible. The job type picks the other pages: students get
        // course, bag, relation and ambition; staff get cultivation, bag and relation; cats, other
        // jobs or a missing job get none.
        PagePanel.GetPage("00_InfoPage").visable = true;
        if (data.CharacterInfo?.Job is Student)
        {
            PagePanel.SetPageVisible("01_CultivationPage", false);
            PagePanel.SetPageVisible("02_CoursePage", true);
            PagePanel.SetPageVisible("03_BagPage", true);
            PagePanel.SetPageVisible("03_RelationPage", true);
            PagePanel.SetPageVisible("05_AmbitionPage", true);
        }
        else if(data.CharacterInfo?.Job is Staff)
        {
            PagePanel.SetPageVisible("01_CultivationPage", true);
            PagePanel.SetPageVisible("02_CoursePage", false);
            PagePanel.SetPageVisible("03_BagPage", true);
            PagePanel.SetPageVisible("03_RelationPage", true);
            PagePanel.SetPageVisible("05_AmbitionPage", false);
        }
        else if (data.CharacterInfo?.Job is Cat)
        {
            PagePanel.SetPageVisible("01_CultivationPage", false);
            PagePanel.SetPageVisible("02_CoursePage", false);
            PagePanel.SetPageVisible("03_BagPage", false);
            PagePanel.SetPageVisible("03_RelationPage", false);
            PagePanel.SetPageVisible("05_AmbitionPage", false);
        }
        else 
        {
            PagePanel.SetPageVisible("01_CultivationPage", false);
            PagePanel.SetPageVisible("02_CoursePage", false);
            PagePanel.SetPageVisible("03_BagPage", false);
            PagePanel.SetPageVisible("03_RelationPage", false);
            PagePanel.SetPageVisible("05_AmbitionPage", false);
        }


        //去掉debug画面，长期关闭
        PagePanel.GetPage("05_DebugPage").visable = false;
        PagePanel.GetPage("05_DebugPage").interactable = false;
    }

    private void Refresh()
    {
        foreach (var item in Modules)
        {
            // Modules receive CharacterInfo, not the entity; the communicate panel below is the
            // only one given the whole entity.
            item.SetData(data.CharacterInfo);
        }

        characteCommunicatePanel.SetData(data);
    }

    #endregion
}
