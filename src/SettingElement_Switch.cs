/*
 * A settings row around a CommonUIHorizontalSwitch that relays the switch's index through its own
 * onValueChanged event. It also recolors the background on hover and passes interactable through
 * to the switch. SetData replaces the runtime listeners, clamps the starting index to the options
 * and configures the switch.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System;
using TMPro;
using UnityEngine.UI;
using Zennerix;
using ProjectSchoolNs;

public class SettingElement_Switch : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [HideInInspector] public bool _interactable;
    public UnityEvent<int> onValueChanged;

    public CommonUIHorizontalSwitch hSwitch;
    public TextMeshProUGUI title;
    public Image bg;
    public bool interactable
    {
        get
        {
            return _interactable;
        }
        set
        {
            _interactable = value;

            hSwitch.interactable = value;
        }
    }

    void OnEnable()
    {
        
        // The relay is attached while the row is enabled and removed in OnDisable. onValueChanged
        // must not be null when this method group is converted to a delegate.
        hSwitch.onValueChanged.AddListener(onValueChanged.Invoke);
    }



    void OnDisable()
    {

        hSwitch.onValueChanged.RemoveListener(onValueChanged.Invoke);
    }
    /// <summary>
    /// 设置开关的数据
    /// </summary>
    /// <param name="title">标签。可以是空</param>
    /// <param name="value">当前选项。必然索引</param>
    /// <param name="Selections">选项（是选项本身，非赋值）</param>
    /// <param name="action">选择后的回调</param>
    public void SetData(string title, int value, string[] Selections, UnityAction<int> action,int selectMinIndex=0, int selectMaxIndex = -1)
    {
        if (this.title) this.title.text = title;
        // RemoveAllListeners clears only runtime listeners, so the new action replaces the one
        // from a previous SetData call.
        onValueChanged.RemoveAllListeners();

        // For example, value 5 with three options becomes 2, and -1 becomes 0. An empty array
        // makes the upper bound -1, below the lower bound, which Math.Clamp rejects with an
        // exception; a null array skips clamping.
        if (Selections != null)
            value = Math.Clamp(value, 0, Selections.Length - 1);

        hSwitch.SetData(Selections, value, selectMinIndex, selectMaxIndex);

        // The action is added only after the switch is configured, so any change raised inside
        // hSwitch.SetData can't reach it.
        this.onValueChanged.AddListener(action);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        this.bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_awesomeColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        this.bg.color = ColorPlatteUtil.GlobalTable.ModuleBG;
    }
}
