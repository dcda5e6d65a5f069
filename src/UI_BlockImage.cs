/*
 * A `RawImage` whose horizontal UV width follows `slider.value`, recalculated only when its
 * `RectTransform` size changes.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 配合Slider使用，使滑动杆随Slider滑动
/// </summary>
public class UI_BlockImage : RawImage
{
    public Slider slider;
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        float sliderValue = slider.value;
        // For example, a slider value of 0.25 samples the left quarter of the texture across the
        // full image.
        uvRect = new Rect(0, 0, sliderValue, 1);
    }
}
