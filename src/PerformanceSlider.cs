/*
 * Draws a ring-shaped gauge as a UI graphic, comparing a current value with a target band and a
 * promotion threshold, and fills text and tooltip templates from the same numbers. Every ratio is
 * a fraction of the promotion maximum clamped to 0..1, mapped onto the arc from ringRange.x to
 * ringRange.y. Setting Value, TargetMaxValue or PromotionMaxValue updates the mark rotation and
 * the text, then marks the graphic dirty so that OnPopulateMesh rebuilds the mesh. Setting
 * ShowTarget updates only the mark and the text.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object=UnityEngine.Object;
using Zennerix;
using UnityEngine.WSA;
using XUGL;

public class PerformanceSlider : MaskableGraphic, I_Tipsable
{
    // 全局数值-------------------------------
    public float passRatio = 0.6f;//进度条中实际数值与提示数值的比例
    public float MaxRaito = 0.8f;//目标数值与提升数值的比例
    public float minMaxValue = 100f;//提升数值的最低值
    public float MarkLineWidth = 0.0025f;//标记线宽度
    public float MarkLineOverflow = 0.0025f;//标记线超出数值范围
    public float valueMul = 1f;//数值显示的倍速
    public string formart = "#0.00";//数值显示格式

    // 绘制参数-------------------------------
    [HideInInspector]
    public float _value;//当前数值
    [HideInInspector]
    public float _targetMaxValue;//目标数值
    [HideInInspector]
    public float _promotionMaxValue;//显示数值
    [HideInInspector]
    public bool _ShowTarget;//显示目标标记

    // 显示参数-------------------------------
    public float Value
    {
        get => _value;
        set
        {
            _value = value;
            SetTextAndMark();
            SetAllDirty();
        }
    }
    public float TargetMaxValue
    {
        get => _targetMaxValue;
        set
        {
            _targetMaxValue = value;
            SetTextAndMark();
            SetAllDirty();
        }
    }
    public float PromotionMaxValue
    {
        get => _promotionMaxValue;
        set
        {
            // Values below minMaxValue are raised to it, so a small maximum cannot stretch the
            // ratios.
            _promotionMaxValue = Mathf.Max(value,minMaxValue);
            SetTextAndMark();
            SetAllDirty();
        }
    }

    public float targetValue => _targetMaxValue * MaxRaito;
    public float promotionTargetValue => _promotionMaxValue * MaxRaito;
    public float valueRatio => Mathf.Clamp01(_value / (_promotionMaxValue));
    public float targetRatio => Mathf.Clamp01((targetValue) / (_promotionMaxValue));
    /// <summary>
    /// Whenever the maximum is nonzero it cancels out, so this is simply MaxRaito clamped to 0..1.
    /// </summary>
    public float promotionValueRatio => Mathf.Clamp01((promotionTargetValue) / (_promotionMaxValue));
    public float targetMaxValueRatio => Mathf.Clamp01((_targetMaxValue) / (_promotionMaxValue));
    /// <summary>
    /// targetValue / MaxRaito gives the target maximum back, so the gap above the target is scaled
    /// by passRatio/(1-passRatio) and subtracted. Example: a target maximum of 200 and a MaxRaito
    /// of 0.8 give a target of 160 and a gap of 40. A passRatio of 0.6 makes that 60, so the lower
    /// edge is 100, which is 0.4 of a promotion maximum of 250.
    /// </summary>
    public float targetminValueRatio => Mathf.Clamp01((targetValue - (targetValue/MaxRaito - targetValue) * (passRatio/(1-passRatio))) / (_promotionMaxValue));
    public bool ShowTarget
    {
        get => _ShowTarget;
        set
        {
            _ShowTarget = value;
            SetTextAndMark();
        }
    }

    public Transform targetMark;

    // prefab参数-------------------------------
    public Vector3 offset;
    public Vector2 ringRange;
    public float insedeRadius;
    public float outsideRadius;

    public Color minColor;
    public Color targetColor;
    public Color maxColor;
    public Color promotionColor;

    public Color BgColor;
    public Color targetMarkColor;
    public Color promotionMarkColor;

    public Color valueColor1;
    public Color valueColor2;
    public Color valueColor3;
    public Color valueColor4;
    public Color valueColor5;

    // 文本内容更新-------------------------------
    public bool showText;
    public TextMeshProUGUI TextField;
    public string TextContent;
    public string tipsTextContent;

    public string GetValueText {
        get {
            string tmp = TextContent;
            float nowV = _value * valueMul;
            float targetV = targetValue * valueMul;
            float promotionV = promotionTargetValue * valueMul;
            float ratio = displayValueRatio;

            if(float.IsNaN(nowV))
                nowV = 0;
            if(float.IsNaN(targetV))
                targetV = 0;
            if(float.IsNaN(promotionV))
                promotionV = 0;
            // Each placeholder in the template is replaced wherever it occurs; a template without
            // placeholders comes back unchanged.
            return tmp
                .Replace("[value]", nowV.ToString(formart))
                .Replace("[targetValue]", targetV.ToString(formart))
                .Replace("[maxValue]", promotionV.ToString(formart))
                .Replace("[valueRatio]", ratio.ToString(formart));
        }
    }

    /// <summary>
    /// The value as a fraction of the target maximum, times valueMul. Example: a value of 100, a
    /// target maximum of 200 and a promotion maximum of 250 give 0.4 / 0.8 = 0.5.
    /// </summary>
    public float displayValueRatio => Mathf.Max(valueRatio / targetMaxValueRatio,0) * valueMul;

    public string GetTipsText {
        get {
            string tmp = tipsTextContent;
            float nowV = _value * valueMul;
            float targetV = targetValue * valueMul;
            float promotionV = promotionTargetValue * valueMul;
            // Computes the same figure as displayValueRatio, inline.
            float ratio = Mathf.Max(valueRatio / targetMaxValueRatio,0) * valueMul;

            if(float.IsNaN(nowV))
                nowV = 0;
            if(float.IsNaN(targetV))
                targetV = 0;
            if(float.IsNaN(promotionV))
                promotionV = 0;
            return tmp
                .Replace("[value]", nowV.ToString(formart))
                .Replace("[targetValue]", targetV.ToString(formart))
                .Replace("[maxValue]", promotionV.ToString(formart))
                .Replace("[valueRatio]", ratio.ToString(formart));
        }
    }

    private void SetTextAndMark() {
        if(targetMark!=null) {
            targetMark.gameObject.SetActive(ShowTarget);
            // Subtracting half of MarkLineWidth centres the mark on the segment DrawMark draws,
            // which ends at the ratio's angle; the angle is then turned into a z rotation as 180
            // minus it.
            targetMark.rotation = Quaternion.Euler(new Vector3(0,0,180 - (ringRange.x + (ringRange.y - ringRange.x) * targetRatio - MarkLineWidth / 2)));
        }
        // Text is written only when showText is set and a TextField is assigned.
        if(TextField!=null&&showText) {
            TextField.text = GetValueText;
        }
    }

    // 提示功能
    public bool Tipsable=>true;

    public void DestoryTipsData(GameObject destoryObject) {
        Helpers.DestroySelf(destoryObject);
    }

    public GameObject GetTipsData() {
        return TipsUtility.GetTextTips(GetTipsText);
    }

    private void DrawRange(VertexHelper vh,float form,float to,Color color) {
        // Maps 0..1 fractions to arc angles. Example: with ringRange (0, 270), a fraction of 0.4
        // becomes 108.
        float curForm = ringRange.x + (ringRange.y - ringRange.x) * form;
        float curTo = ringRange.x + (ringRange.y - ringRange.x) * to;
        UGL.DrawDoughnut(vh,offset,insedeRadius,outsideRadius,color,Color.clear,curForm,curTo,floatAlphaToIntAlpha:1);
    }

    private void DrawMark(VertexHelper vh,float ratio,Color color) {
        // The mark is a sliver MarkLineWidth wide that ends at the ratio's angle and reaches past
        // both radii by MarkLineOverflow.
        float curForm = ringRange.x + (ringRange.y - ringRange.x) * ratio - MarkLineWidth;
        float curTo = ringRange.x + (ringRange.y - ringRange.x) * ratio;
        UGL.DrawDoughnut(vh,offset,insedeRadius - MarkLineOverflow,outsideRadius + MarkLineOverflow,color,Color.clear,curForm,curTo,floatAlphaToIntAlpha:1);
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        vh.Clear();
        // Bands are drawn first, then the value arc, then the marks, so each later piece sits over
        // the earlier ones. The bands run from 0 to the lower target edge, then to the target, to
        // the target maximum, to the promotion threshold, and to the end.
        if(ShowTarget) {
            DrawRange(vh,targetMaxValueRatio,promotionValueRatio,promotionColor);
            DrawRange(vh,promotionValueRatio,1,BgColor);
            DrawRange(vh,0,targetminValueRatio,minColor);
            DrawRange(vh,targetminValueRatio,targetRatio,targetColor);
            DrawRange(vh,targetRatio,targetMaxValueRatio,maxColor);
        }
        else {
            DrawRange(vh,0,1,BgColor);
        }
        // The value colour comes from the band in which valueRatio falls. With the example
        // numbers, a valueRatio of 0.4 is not below the lower edge of 0.4, so valueColor2 is used.
        Color nc = valueColor1;
        if(valueRatio < targetminValueRatio)
            nc = valueColor1;
        else if(valueRatio < targetRatio)
            nc = valueColor2;
        else if(valueRatio < targetMaxValueRatio)
            nc = valueColor3;
        else if(valueRatio < promotionValueRatio)
            nc = valueColor4;
        else
            nc = valueColor5;
        DrawRange(vh,0,valueRatio,nc);

        if(ShowTarget) {
            DrawMark(vh,targetRatio,targetMarkColor);
            DrawMark(vh,promotionValueRatio,promotionMarkColor);
        }
    }
}
