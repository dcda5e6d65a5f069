/*
 * A UI progress bar that drives a fill image, an optional handle, an optional target marker and
 * target fill, a gradient tint and a formatted value label, and also supplies tooltip text.
 * SetValue stores the raw value. It then either passes the value to the optional
 * ChangeNumberEffect or applies it at once through InternalSetValue, which clamps it for display.
 * TargetValue places the marker according to the fill image's fill method, and the marker is
 * placed again whenever the rect size changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections;
using FrameworkNs;
using ProjectSchoolNs;
using TMPro;

public class SampleSlider : UIBehaviour, I_Tipsable
{
    public Image fill;

    public RectTransform handle;
    public Image fillTex;
    public bool ShowTarget;
    public RectTransform target;
    public bool ShowTargetProgress;
    public Image targetProgress;

	[Obsolete("", true)]
	[SerializeField]
	[HideInInspector]
	string Tips;
	[SerializeField]
	I18nText TipsI18n;
    
	[PostI18nText]
	public string OverrideTips { get; set; }

    /// <summary>
    /// True when either tip source has text, which matches the two cases in which GetTipsData
    /// returns a tip.
    /// </summary>
    public bool Tipsable => TipsI18n.IsValid || !string.IsNullOrEmpty(OverrideTips);

    public bool controlColor;
	public Gradient colorGradient;
	
	public bool showText;
	public TextMeshProUGUI text;
	public float valueMul=1;
	public string formart="#0.00";

	[Obsolete("", true)]
	[HideInInspector]
	public string TextContent;

	[I18nText(IsTrueCondition = nameof(showText),
		Description = "[value]会被替换成具体的进度值")]
	public I18nText TextContentI18n;

	[HideInInspector]
	public Color _fillColor;

	
	[HideInInspector]
	public float _value;

	[HideInInspector]
	public float _TargetValue;

    [SerializeReference]
    public ChangeNumberEffect changeEffect;
    /// <summary>
    /// Setting this tints fillTex at once, but a later SetValue with controlColor on replaces that
    /// tint with the gradient colour.
    /// </summary>
    public Color fillColor
    {
        get
        {
            return _fillColor;
        }
        set
        {
            _fillColor = value;
            if (fillTex != null)
            {
                fillTex.color = _fillColor;
            }
        }
    }
    public bool UseLocalTransform=false;
    public float AngleOffset = 0;
    public float AngleScale = 1;
    /// <summary>
    /// Assigning this property animates whenever a change effect is present, because it passes true
    /// to SetValue.
    /// </summary>
    public virtual float value
    {
        get { return _value; }
        set { SetValue(value, true); }
    }
    public float TargetValue
    {
        get { return _TargetValue; }
        set
        {
            _TargetValue = value;
            if (target != null)
            {
                if (ShowTarget)
                {
                    target.gameObject.SetActive(true);
                    if (fill != null)
                    {
                        switch (fill.fillMethod)
                        {
                            case Image.FillMethod.Horizontal:
                            {
                                // Position is measured from the rect's centre: width 200 and
                                // target 0.25 give x = 50 - 100 = -50.
                                float width = this.transform.GetComponent<RectTransform>().rect.size.x;
                                target.anchoredPosition = new Vector2(width * _TargetValue - width / 2,
                                    target.anchoredPosition.y);
                                break;
                            }
                            case Image.FillMethod.Vertical:
                            {

                                float height = this.transform.GetComponent<RectTransform>().rect.size.y;
                                target.anchoredPosition = new Vector2(target.anchoredPosition.x,
                                    height * _TargetValue - height / 2);
                                break;
                            }
                            // Target 0.5 with offset 0 and scale 1 gives 0 degrees, and target 0
                            // gives -180. Fill methods other than these three leave the marker
                            // where it is.
                            case Image.FillMethod.Radial360:
                                if (UseLocalTransform)
                                {
                                    target.localRotation =
                                        Quaternion.Euler(0, 0, (360 * _TargetValue - 180 + AngleOffset) * AngleScale);
                                }
                                else
                                {
                                    target.rotation =
                                        Quaternion.Euler(0, 0, (360 * _TargetValue - 180 + AngleOffset) * AngleScale);
                                }

                                break;
                        }
                    }
                }
                else
                {
                    target.gameObject.SetActive(false);
                }
            }

            if (targetProgress != null)
            {
                if (ShowTargetProgress)
                {
                    targetProgress.gameObject.SetActive(true);
                    targetProgress.fillAmount = _TargetValue;
                }
                else
                {
                    targetProgress.gameObject.SetActive(false);
                }
            }
        }
    }

	protected override void Awake()
	{
		base.Awake();
        if (changeEffect != null)
        {
            // Gives the effect this GameObject as its key before any SetValue call uses the
            // effect.
            changeEffect.key = gameObject;
        }
	}

	public void SetValue(float value, bool animation = false)
    {
	    _value = value;
        if (fill != null)
        {
	        // Without animation the effect is initialised at the value, with InternalSetValue as
	        // its callback; without an effect the fill is set directly.
	        if (changeEffect != null)
	        {
		        if (animation)
		        {
			        changeEffect.SetTarget(value);
		        }
		        else
		        {
			        changeEffect.InitFloat(value, InternalSetValue);
		        }
	        }
	        else
	        {
		        InternalSetValue(value);
	        }
            // The gradient is only sampled for finite, non-negative values, clamped to 1, so 1.7
            // samples the end colour and NaN keeps the old tint.
            if (fillTex != null && controlColor && !float.IsNaN(_value) && _value >= 0 && !float.IsInfinity(_value))
            {
                fillTex.color = colorGradient.Evaluate(Mathf.Clamp(_value, 0, 1));
            }
        }

        if (text != null)
        {
	        if (showText)
	        {
		        text.gameObject.SetActive(true);
		        // Value 0.456 with valueMul 100 and format #0.00 puts 45.60 in place of [value];
		        // NaN is shown as 0.
		        var toStrV = _value * valueMul;
		        if (float.IsNaN(toStrV))
		        {
			        toStrV = 0;
		        }
		        string s = TextContentI18n.GetText();
		        text.text = s?.Replace("[value]", toStrV.ToString(formart));
	        }
	        else
	        {
		        text.gameObject.SetActive(false);
	        }
        }
    }

    private void InternalSetValue(float value)
    {
	    // Both handle anchors share the clamped x, which pins the handle at that fraction of the
	    // width while its y anchors span 0 to 1; for example, 1.3 becomes 1.
	    value = Mathf.Clamp01(value);
	    fill.fillAmount = value;
	    if (handle)
	    {
		    var aMin = Vector2.zero;
		    var aMax = Vector2.one;
		    aMin[0] = aMax[0] = value;
		    handle.anchorMin = aMin;
		    handle.anchorMax = aMax;
	    }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Reassigning the property runs its setter again, so the marker is placed using the new
        // width or height.
        TargetValue = TargetValue;
    }
    public void SetTargetValueDelay(float v)
    {
        StartCoroutine(SetTargetValue(v));
    }

    /// <summary>
    /// The assignment happens two frames later, so the marker is placed using the rect size at that
    /// point.
    /// </summary>
    IEnumerator SetTargetValue(float v)
    {
        yield return null;
        yield return null;
        TargetValue = v;
    }

    public GameObject GetTipsData()
    {
	    // OverrideTips takes precedence over TipsI18n; with neither, no tip object is made.
	    if (!string.IsNullOrEmpty(OverrideTips))
	    {
		    return TipsUtility.GetTextTips(OverrideTips);
	    }

	    if (TipsI18n.IsValid)
	    {
		    return TipsUtility.GetTextTips(TipsI18n.GetText());
	    }

	    return null;
    }

    public void DestoryTipsData(GameObject destoryObject)
    {
        if (destoryObject != null)
        {
            Helpers.DestroySelf(destoryObject);
        }
    }
}
