/*
 * A settings row that pairs a Slider with a title, a value label and a background that highlights
 * on hover. SetData sets the range and value and swaps the callback. The slider's change event,
 * subscribed only while the row is enabled, refreshes the label and forwards the value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SettingElement_Slider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [HideInInspector] public bool _interactable;
    public UnityAction<float> onValueChanged;

    public string Formart { get; set; } = "0";
    public Slider slider;
    public TextMeshProUGUI title, slidervalue;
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
            slider.interactable = value;
        }
    }
    public bool IsPercentage { get; set; }

    void OnEnable()
    {
        slider.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Percentage mode divides by 0.01, which multiplies by 100, before formatting. For example,
    /// 0.25 with Formart "0" shows "25".
    /// </summary>
    void OnValueChanged(float arg0)
    {
        if (IsPercentage)
        {
            slidervalue.text = (arg0 / .01f).ToString(Formart);
        }
        else
        {
            slidervalue.text = arg0.ToString(Formart);
        }
        onValueChanged?.Invoke(arg0);
    }
    void OnDisable()
    {
        slider.onValueChanged.RemoveListener(OnValueChanged);
    }


    public void SetData(string title, float value, float min, float max, UnityAction<float> action)
    {
        this.title.text = title;
        // The callback is cleared before the value is set, so a change event fired by that
        // assignment can't call the previous owner's action. The label is then written directly,
        // because the new action is not called for the starting value.
        onValueChanged = null;
        slider.maxValue = max;
        slider.minValue = min;
        slider.value = value;
        onValueChanged = action;
        if (IsPercentage)
        {
            slidervalue.text = (value / .01f).ToString(Formart);
        }
        else
        {
            slidervalue.text = value.ToString(Formart);
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        bg.color = ColorPlatteUtil.GlobalTable.BlockBGColor_awesomeColor;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        bg.color = bg.color = ColorPlatteUtil.GlobalTable.ModuleBG;

    }
}
