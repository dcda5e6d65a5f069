/*
 * A settings row wrapping a Toggle whose changes, while the row is enabled, are forwarded through
 * a UnityEvent<bool>. SetData replaces the callback and sets the starting state, and pointer enter
 * and exit recolor the background.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using Zennerix;

public class SettingElement_toggle : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [HideInInspector] public bool _interactable;
    public UnityEvent<bool> onValueChanged;

    public Toggle settoggle;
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

            settoggle.interactable = value;
        }
    }

    void OnEnable()
    {
        
        settoggle.onValueChanged.AddListener(InvokeValueChanged);
    }
    /// <summary>
    /// Using a named method gives OnDisable the same delegate to remove that OnEnable added.
    /// </summary>
    void InvokeValueChanged(bool arg0)
    {
        onValueChanged.Invoke(arg0);
    }


    void OnDisable()
    {

        settoggle.onValueChanged.RemoveListener(InvokeValueChanged);
    }
    /// <summary>
    /// 设置开关的数据
    /// </summary>
    /// <param name="title">标签</param>
    /// <param name="value">当前状态</param>
    /// <param name="action">切换后的回调</param>
    public void SetData(string title, bool value, UnityAction<bool> action)
    {
        this.title.text = title;
        // Runtime listeners are cleared before isOn is set, so a change event caused by the new
        // state reaches neither the old action nor the new one. The new action is registered only
        // afterwards.
        onValueChanged.RemoveAllListeners();


        settoggle.isOn = value;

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
