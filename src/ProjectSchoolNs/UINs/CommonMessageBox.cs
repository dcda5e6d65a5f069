/*
 * Builds message boxes on the top UI layer from named templates and fills their title, text, icon,
 * buttons and close behavior. The NewBox overloads instantiate a template, bring it to the front
 * and register it with the UI manager. The video boxes open their panels directly, and the soft
 * boxes can also close themselves after a delay. SetData runs content, button, close button and
 * layer setup in that order. Subclasses override OnProcessButton to choose their buttons. Each
 * button helper parents its button under buttonRoot and hooks a click to DestoryPanel, which
 * invokes the close callback.
 */
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ProjectSchoolNs.UINs
{
	public class CommonMessageBox : UIPanelBase
	{
		/// <summary>
		/// Callback invoked by DestoryPanel each time it runs, before the object is destroyed.
		/// </summary>
		public delegate void OnMessageClose();

		[SerializeField]
		protected RectTransform buttonRoot;

		public Image IconSprite;

		public TextMeshProUGUI Title;

		public TextMeshProUGUI InfoMessage;

		public Button CloseButton;

		[SerializeField]
		private Toggle noMoreToggle;

		[SerializeField]
		private TMP_InputField inputField;

		[SerializeField]
		private TextMeshProUGUI inputFieldTitle;

		private OnMessageClose onMessageBoxClose;

		public RectTransform ButtonRoot => buttonRoot;

		/// <summary>
		/// Holds the canClose value last given to InitCloseButton.
		/// </summary>
		public bool CanClose { get; set; }

		/// <summary>
		/// Sets the toggle without raising its listeners, so callback only hears later user
		/// changes; when there is no toggle the call does nothing.
		/// </summary>
		public void SetNoMoreToggleCallback(bool value, UnityAction<bool> callback)
		{
			if ((bool)noMoreToggle)
			{
				noMoreToggle.SetIsOnWithoutNotify(value);
				((UnityEvent<bool>)(object)noMoreToggle.onValueChanged).AddListener(callback);
			}
		}

		/// <summary>
		/// Fills the title, placeholder and starting text, then runs every edit through the game
		/// manager's dirty-word replacement, which masks matches with '*'. SetTextWithoutNotify
		/// writes the filtered text back without raising onValueChanged again, which would
		/// otherwise call this listener again.
		/// </summary>
		public void InitInputField(string title, string placeholder, string defaultText = null)
		{
			if (!inputField)
			{
				return;
			}
			if ((bool)inputFieldTitle)
			{
				((TMP_Text)(object)inputFieldTitle).text = title;
			}
			// Only a TextMeshProUGUI placeholder gets the text; a placeholder of any other graphic
			// type is left as it is.
			TextMeshProUGUI val = inputField.placeholder as TextMeshProUGUI;
			if (val != null)
			{
				val.text = placeholder;
			}
			// Assigned before the filter listener is added, so this text appears exactly as given.
			inputField.text = defaultText;
			((UnityEvent<string>)(object)inputField.onValueChanged).AddListener(delegate(string str)
			{
				Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref str, '*');
				inputField.SetTextWithoutNotify(str);
			});
		}

		/// <summary>
		/// Returns null when the box has no input field, which callers can tell apart from an empty
		/// entry.
		/// </summary>
		public string GetInputFieldText()
		{
			if ((bool)inputField)
			{
				return inputField.text;
			}
			return null;
		}

		/// <summary>
		/// Uses the type name as the template key, e.g. NewBox&lt;ClubLevelUpMessageBox&gt;() loads
		/// "ClubLevelUpMessageBox".
		/// </summary>
		public static T NewBox<T>() where T : CommonMessageBox
		{
			return NewBox<T>(typeof(T).Name);
		}

		public static T NewBox<T>(float priority) where T : CommonMessageBox
		{
			return NewBox<T>(typeof(T).Name, priority);
		}

		/// <summary>
		/// Unlike the overloads that take text, this one does not call SetData, so the caller must
		/// fill the returned box itself.
		/// </summary>
		public static T NewBox<T>(string templateKey) where T : CommonMessageBox
		{
			T val = UnityEngine.Object.Instantiate<T>(Zennerix.ObjectTable.GetUIData<T>(templateKey), Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI));
			((Component)(object)val).gameObject.transform.SetAsLastSibling();
			Singleton<UIManager>.Instance.AddMessageBox(val);
			return val;
		}

		public static T NewBox<T>(string templateKey, float priority) where T : CommonMessageBox
		{
			T val = UnityEngine.Object.Instantiate<T>(Zennerix.ObjectTable.GetUIData<T>(templateKey), Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI));
			((Component)(object)val).gameObject.transform.SetAsLastSibling();
			Singleton<UIManager>.Instance.AddMessageBox(val, priority);
			return val;
		}

		/// <summary>
		/// A null sprite keeps the template's icon, because InitContent replaces the icon only when
		/// both the sprite and the image exist. A null templateKey falls back to
		/// "CommonMessageBox".
		/// </summary>
		public static CommonMessageBox NewBox(string Title, string InfoMessage, Sprite sprite, IList<CommonButton.CommonButtonConfig> ButtonConfig, bool canClose, OnMessageClose onCloseCall = null, string templateKey = "CommonMessageBox", bool uiPause = false, bool Mask = false, float Priority = 0f)
		{
			GameObject boxObject = UnityEngine.Object.Instantiate<GameObject>(Zennerix.ObjectTable.GetUIData(templateKey ?? "CommonMessageBox"), Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI));
			boxObject.transform.SetAsLastSibling();
			CommonMessageBox messageBox = boxObject.GetComponent<CommonMessageBox>();
			messageBox.SetData(Title, InfoMessage, sprite, ButtonConfig, canClose, onCloseCall);
			messageBox.isTimePause = uiPause;
			messageBox.needMask = Mask;
			Singleton<UIManager>.Instance.AddMessageBox(messageBox, Priority);
			return messageBox;
		}

		/// <summary>
		/// Looks the sprite up by name in SpriteTable, then passes everything on to the Sprite
		/// overload.
		/// </summary>
		public static CommonMessageBox NewBox(string Title, string InfoMessage, string sprite, IList<CommonButton.CommonButtonConfig> ButtonConfig, bool canClose, OnMessageClose onCloseCall = null, string templateKey = "CommonMessageBox", bool uiPause = false, bool Mask = false, float Priority = 0f)
		{
			return NewBox(sprite: SpriteTable.GetSprite(sprite), Title: Title, InfoMessage: InfoMessage, ButtonConfig: ButtonConfig, canClose: canClose, onCloseCall: onCloseCall, templateKey: templateKey, uiPause: uiPause, Mask: Mask, Priority: Priority);
		}

		/// <summary>
		/// The short form: the sprite is named, and the box can always be closed (a box without
		/// buttons relies on it).
		/// </summary>
		public static CommonMessageBox NewBox(string title, string content, string titleSprite, IList<CommonButton.CommonButtonConfig> commonButtonConfigs = null)
		{
			return NewBox(title, content, titleSprite, commonButtonConfigs, true);
		}

		/// <summary>
		/// Opens the panel directly instead of registering it with the UI manager as a message box.
		/// </summary>
		public static CommonMessageBox NewVideoBox(string Title, VideoClip clip, string InfoMessage, Sprite sprite, IList<CommonButton.CommonButtonConfig> ButtonConfig, bool canClose, OnMessageClose onCloseCall, string templateKey = "CommonVideoBox", bool uiPause = false, bool Mask = false)
		{
			GameObject boxObject = UnityEngine.Object.Instantiate<GameObject>(Zennerix.ObjectTable.GetUIData(templateKey), Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI));
			boxObject.transform.SetAsLastSibling();
			CommonVideoBox videoBox = boxObject.GetComponent<CommonVideoBox>();
			videoBox.SetData(Title, clip, InfoMessage, null, ButtonConfig, canClose, onCloseCall);
			((UIPanelBase)(object)videoBox).OpenPanel();
			return videoBox;
		}

		public static CommonSoftVideoBox NewSoftVideoBox(string Title, VideoClip clip, string InfoMessage, Sprite sprite, IList<CommonButton.CommonButtonConfig> ButtonConfig, bool canClose, OnMessageClose onCloseCall, string templateKey = "CommonSoftVideoBox", int site = 0, float lifeTime = -1f, bool uiPause = false, bool Mask = false, List<VideoDalogue> VideoDalogues = null)
		{
			GameObject curGO = null;
			// A site of 0 places the box on the soft message layer; any other value puts it under
			// the dynamic root's soft video container.
			curGO = ((site != 0) ? UnityEngine.Object.Instantiate<GameObject>(Zennerix.ObjectTable.GetUIData(templateKey), Singleton<UIManager>.Instance.DynamicUIRoot.SoftVideoRoot) : UnityEngine.Object.Instantiate<GameObject>(Zennerix.ObjectTable.GetUIData(templateKey), Singleton<UIManager>.Instance.GetLayerTransform(UILayer.SoftmessageUI)));
			curGO.transform.SetAsLastSibling();
			CommonSoftVideoBox curComponent = curGO.GetComponent<CommonSoftVideoBox>();
			curComponent.SetData(Title, clip, InfoMessage, sprite, ButtonConfig, canClose, onCloseCall, VideoDalogues);
			curComponent.isTimePause = uiPause;
			curComponent.needMask = Mask;
			((UIPanelBase)(object)curComponent).OpenPanel();
			// Only a positive lifeTime schedules the close, so the default -1 keeps the box until
			// it is closed some other way. The delayed task checks that the object still exists
			// because the box may already be gone by then.
			if (lifeTime > 0f)
			{
				SingletonMonoBehaviour<Zennerix.TaskRunner>.Instance.RunDelayTask(lifeTime, true, delegate
				{
					if ((UnityEngine.Object)(object)curGO != null)
					{
						((UIPanelBase)(object)curComponent).ClosePanel();
					}
				});
			}
			return curComponent;
		}

		public static CommonSoftMessageBoxV2 NewSoftMessageBoxV2(string Name, string InfoMessage, Sprite Icon = null, Action onClickCall = null, string templateKey = "CommonSoftMessageBoxV2", float lifeTime = -1f, bool useUnScaleTime = false)
		{
			// Gets an instance of the template already parented on the soft message V2 layer, then
			// fills it and opens it.
			CommonSoftMessageBoxV2 curComponent = Zennerix.ObjectTable.GetUIDataInstanceComponment<CommonSoftMessageBoxV2>(templateKey, UILayer.SoftmessageUIV2, Singleton<UIManager>.Instance.GetLayerTransform(UILayer.SoftmessageUIV2));
			curComponent.SetData(Name, InfoMessage, Icon, onClickCall);
			((UIPanelBase)(object)curComponent).OpenPanel();
			// The close is scheduled only if the task runner exists as well. With lifeTime 3, the
			// close is requested three seconds later, with timing as useUnScaleTime selects.
			if (lifeTime > 0f && (bool)SingletonMonoBehaviour<Zennerix.TaskRunner>.Instance)
			{
				SingletonMonoBehaviour<Zennerix.TaskRunner>.Instance.RunDelayTask(lifeTime, useUnScaleTime, delegate
				{
					if ((bool)curComponent)
					{
						((UIPanelBase)(object)curComponent).ClosePanel();
					}
				});
			}
			return curComponent;
		}

		/// <summary>
		/// InitLayer runs last, so whatever the template's placement, the box ends up parented to
		/// the top UI layer and in front.
		/// </summary>
		protected virtual void SetData(string title, string infoMessage, Sprite spite, IList<CommonButton.CommonButtonConfig> buttonConfig, bool canClose, OnMessageClose onCloseCall)
		{
			InitContent(title, infoMessage, spite);
			InitButtons(buttonConfig);
			InitCloseButton(canClose, onCloseCall);
			InitLayer();
		}

		/// <summary>
		/// Passing false keeps the box's local layout values instead of preserving its world
		/// position.
		/// </summary>
		public void InitLayer()
		{
			base.transform.SetParent(Singleton<UIManager>.Instance.GetLayerTransform(UILayer.TopUI), false);
			base.transform.SetAsLastSibling();
		}

		/// <summary>
		/// Removing the listener before adding it leaves exactly one DestoryPanel listener, even
		/// when this runs twice on the same box. The callback is stored even without a CloseButton,
		/// so DestoryPanel still invokes it.
		/// </summary>
		public void InitCloseButton(bool canClose, OnMessageClose onCloseCall)
		{
			onMessageBoxClose = onCloseCall;
			CanClose = canClose;
			if (!CloseButton)
			{
				return;
			}
			CloseButton.gameObject.SetActive(canClose);
			CloseButton.onClick.RemoveListener(DestoryPanel);
			CloseButton.onClick.AddListener(DestoryPanel);
		}

		/// <summary>
		/// A null title leaves the template's title alone, while an empty one hides the title's
		/// parent object.
		/// </summary>
		public void InitContent(string title, string infoMessage, Sprite sprite)
		{
			if ((bool)InfoMessage)
			{
				((TMP_Text)(object)InfoMessage).text = infoMessage;
			}
			if ((bool)Title && title != null)
			{
				((TMP_Text)(object)Title).text = title;
				((TMP_Text)(object)Title).transform.parent.gameObject.SetActive(((TMP_Text)(object)Title).text.Length > 0);
			}
			if ((bool)sprite && (bool)IconSprite)
			{
				IconSprite.sprite = sprite;
			}
		}

		/// <summary>
		/// The button root is activated only if OnProcessButton left at least one child under it;
		/// otherwise its active state stays as it was.
		/// </summary>
		public void InitButtons(IList<CommonButton.CommonButtonConfig> buttonConfig)
		{
			OnProcessButton(buttonConfig);
			if ((bool)buttonRoot && buttonRoot.childCount > 0)
			{
				buttonRoot.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Default hook: one button per config entry, and none for a null or empty list.
		/// </summary>
		protected virtual void OnProcessButton(IList<CommonButton.CommonButtonConfig> buttonConfig)
		{
			if (buttonConfig != null && buttonConfig.Count > 0)
			{
				foreach (CommonButton.CommonButtonConfig item in buttonConfig)
				{
					NewButton(item);
				}
			}
		}

		/// <summary>
		/// The callback runs on every call; Unity's liveness check skips Destroy on an object that
		/// is already destroyed.
		/// </summary>
		public override void DestoryPanel()
		{
			onMessageBoxClose?.Invoke();
			if ((bool)this)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}

		/// <summary>
		/// Appends callback to the OnClick set up by the CommonButton factory, so it runs after
		/// whatever the factory placed there, which includes closing the box.
		/// </summary>
		protected CommonButton NewButtonPositive(string text, Action callback)
		{
			CommonButton commonButton = CommonButton.NewButtonPositive(text, delegate
			{
				DestoryPanel();
			});
			Transform buttonTransform = commonButton.transform;
			// Passing false keeps local layout values, and the scale is then forced to one.
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			commonButton.OnClick = (Action)Delegate.Combine(commonButton.OnClick, callback);
			return commonButton;
		}

		protected CommonButton NewConfirmButton(Action callback)
		{
			CommonButton commonButton = CommonButton.NewConfirmButton(delegate
			{
				DestoryPanel();
			});
			Transform buttonTransform = commonButton.transform;
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			commonButton.OnClick = (Action)Delegate.Combine(commonButton.OnClick, callback);
			return commonButton;
		}

		protected CommonButton NewConfirmButtonPositive(Action callback)
		{
			CommonButton commonButton = CommonButton.NewConfirmButtonPositive(delegate
			{
				DestoryPanel();
			});
			Transform buttonTransform = commonButton.transform;
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			commonButton.OnClick = (Action)Delegate.Combine(commonButton.OnClick, callback);
			return commonButton;
		}

		/// <summary>
		/// The click only closes the box; it runs no extra action.
		/// </summary>
		protected CommonButton NewCancelButton()
		{
			CommonButton commonButton = CommonButton.NewCancelButton(delegate
			{
				DestoryPanel();
			});
			Transform buttonTransform = commonButton.transform;
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			return commonButton;
		}

		protected CommonButton NewCancelButton(Action callback)
		{
			CommonButton commonButton = CommonButton.NewCancelButton(delegate
			{
				DestoryPanel();
			});
			Transform buttonTransform = commonButton.transform;
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			commonButton.OnClick = (Action)Delegate.Combine(commonButton.OnClick, callback);
			return commonButton;
		}

		protected CommonButton NewCloseButton()
		{
			CommonButton commonButton = CommonButton.NewCloseButton(delegate
			{
				DestoryPanel();
			});
			Transform buttonTransform = commonButton.transform;
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			return commonButton;
		}

		protected CommonButton NewCloseButton(Action callback)
		{
			CommonButton commonButton = CommonButton.NewCloseButton(delegate
			{
				DestoryPanel();
			});
			Transform buttonTransform = commonButton.transform;
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			commonButton.OnClick = (Action)Delegate.Combine(commonButton.OnClick, callback);
			return commonButton;
		}

		/// <summary>
		/// Used by the default OnProcessButton for each config entry.
		/// </summary>
		protected CommonButton NewButton(CommonButton.CommonButtonConfig config)
		{
			CommonButton commonButton = CommonButton.NewButton(config);
			Transform buttonTransform = commonButton.transform;
			buttonTransform.SetParent(buttonRoot, false);
			buttonTransform.localScale = Vector3.one;
			// The config's own click action runs from the config; the button's OnClick only
			// destroys the box.
			commonButton.OnClick = DestoryPanel;
			return commonButton;
		}
	}
}
