/*
 * Adds sounds, tooltips and highlight clearing to a UI element. Pointer enter, down and up each
 * play their FMOD event through the AudioManager singleton. GetTipsData picks tooltip content in
 * priority order: the delegate, then override text, then localized text, the same three cases
 * Tipsable checks. Clicks clear this object's highlight frame, both through the sibling Button
 * hooked in Awake and through OnPointerClick, which also raises onClick with the pointer data.
 */
using System;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs;
using ProjectSchoolNs.HighlightFrameNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ButtonEvent : PanelEvent, I_Tipsable, IPointerUpHandler, IPointerDownHandler, IPointerClickHandler
{
	public enum AudioType
	{
		Default = 0,
		Fmod = 1,
	}

	private Button button;

	/// <summary>
	/// Kept serialized but hidden, and marked obsolete as an error so no code can read it, leaving
	/// tipsTextI18n as the text source.
	/// </summary>
	[Obsolete("", true)]
	[HideInInspector]
	[SerializeField]
	private string tipsText;

	[Multiline]
	public I18nText tipsTextI18n;

	/// <summary>
	/// Takes priority over both text sources; CharacterCardV2 sets it on its assignment button.
	/// </summary>
	public Func<GameObject> GetTipsObject;

	public string OverrideTipsText { get; set; }

	public bool Tipsable => tipsTextI18n.IsValid || !string.IsNullOrEmpty(OverrideTipsText) || GetTipsObject != null;

	[FMODUnity.EventRef]
	public string Audio_Hummer_Buttom;
	
	[FMODUnity.EventRef]
	public string Audio_ClickDown;
	
	[FMODUnity.EventRef]
	public string Audio_ClickUp;
	
	public event Action<PointerEventData> onClick;

	public void Awake()
	{
		button = gameObject.GetComponent<Button>();
		if (!(button == null))
		{
			button.onClick.AddListener(OnClick);
		}
	}

	private void OnClick()
	{
		HighlightUtility.CleanHeightLightFrame(this);
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		Singleton<ProjectSchoolNs.AudioNs.AudioManager>.Instance.PlayOneShot(Audio_Hummer_Buttom);
	}
	
	public GameObject GetTipsData()
	{
		if (GetTipsObject != null)
		{
			return GetTipsObject();
		}
		if (!string.IsNullOrEmpty(OverrideTipsText))
		{
			return TipsUtility.GetTextTips(OverrideTipsText);
		}
		if (tipsTextI18n.IsValid)
		{
			return TipsUtility.GetTextTips(TextUtility.TextProcess(tipsTextI18n.GetText(), null));
		}
		return null;
	}

	public void DestoryTipsData(GameObject destoryObject)
	{
		UnityEngine.Object.Destroy(destoryObject);
	}
	
	public void OnPointerDown(PointerEventData eventData)
	{
		Singleton<ProjectSchoolNs.AudioNs.AudioManager>.Instance.PlayOneShot(Audio_ClickDown);
	}
	
	public void OnPointerUp(PointerEventData eventData)
	{
		Singleton<ProjectSchoolNs.AudioNs.AudioManager>.Instance.PlayOneShot(Audio_ClickUp);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		HighlightUtility.CleanHeightLightFrame(this);
		this.onClick?.Invoke(eventData);
	}
}
