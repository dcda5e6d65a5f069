/*
 * Builds and drives a reusable clickable button that shows text, an optional icon, interactable
 * state, click sounds and a hover tip. A button can be filled either from a CommonButtonConfig
 * (through SetData) or straight from a text and a callback (through the static NewButton helpers,
 * which create the instance from a UI template key). When clicked, the config's Click runs first
 * and then the component's own OnClick. The New*Config helpers only build configs; SetData or
 * NewButton(config) has to apply them before they show on screen. The interactable state also
 * decides whether the I_Tipsable tip is offered.
 */
using FMODUnity;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.UINs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace ProjectSchoolNs
{
    public class CommonButton : MonoBehaviour, I_Tipsable
    {

        /// <summary>
        /// Serializable description of one button. It holds the text source, the template key, the
        /// icon sprite key, the click actions, the audio event refs and the interactability rules
        /// that SetData reads.
        /// </summary>
        [System.Serializable]
        public class CommonButtonConfig
        {
            [UniqueId]
            public string textI18nKey;
            [I18nText]
            public string text;
            [UIPrefabAsset(typeof(CommonButton))]
            public string templete;
            public string OverrideText { get; set; } = null;
            public ConditionnGroup InteractiveCondition;

            /// <summary>
            /// Resolves the label in three steps: OverrideText wins when it is non-empty; otherwise
            /// textI18nKey is used as the lookup key, or text when the key is empty, and text is
            /// also passed as the second argument. For example, an empty key with text "Apply"
            /// looks up "Apply".
            /// </summary>
            [PostI18nText]
            public string GetText()
            {
                if (!string.IsNullOrEmpty(OverrideText))
                {
                    return OverrideText;
                }
                var key = string.IsNullOrEmpty(textI18nKey) ? text : textI18nKey;
                return Framework.I18nMgr.GetText(key, text);
            }

            /// <summary>
            /// Keeps its "applyIcon" default only for the protected constructor and serialized
            /// data; every public constructor overwrites it.
            /// </summary>
            [SpriteAsset(30, 30)]
            public string buttonIcon = "applyIcon";
            public EventGroup onClickEventGroup;
            [System.NonSerialized]
            public Action OnClick;

            [FMODUnity.EventRef]
            public string AudioClickUpEventRef;
            [FMODUnity.EventRef]
            public string AudioClickDownEventRef;

            /// <summary>
            /// The public constructors all set OverrideText, so GetText returns the given string
            /// instead of doing a lookup. The one- and two-argument forms set buttonIcon to null,
            /// which makes SetData hide the icon.
            /// </summary>
            protected CommonButtonConfig() { }
            public CommonButtonConfig(string buttonText)
            {
                this.buttonIcon = null;
                this.OverrideText = buttonText;
                this.onClickEventGroup = null;
            }

            public CommonButtonConfig(string buttonText, Action onClick)
            {
                this.buttonIcon = null;
                this.OnClick = onClick;
                this.OverrideText = buttonText;
                this.onClickEventGroup = null;
            }

            public CommonButtonConfig(string buttonText, string buttonIcon, Action onClick)
            {
                this.buttonIcon = buttonIcon;
                this.OnClick = onClick;
                this.OverrideText = buttonText;
                this.onClickEventGroup = null;
            }

            public CommonButtonConfig(string buttonText, string buttonIcon, Action onClick, EventGroup onClickEventGroup)
            {
                this.buttonIcon = buttonIcon;
                this.OnClick = onClick;
                this.OverrideText = buttonText;
                this.onClickEventGroup = onClickEventGroup;
            }

            /// <summary>
            /// Read only by SetData, where it can lower the interactable state after
            /// InteractiveCondition has been applied but can never raise it.
            /// </summary>
            [System.NonSerialized]
            public System.Func<bool> CanInteract;
            /// <summary>
            /// Invokes the event group before the plain action. Either one may be null.
            /// </summary>
            public virtual void Click()
            {
                onClickEventGroup?.Invoke();
                OnClick?.Invoke();
            }
        }

        public Button button;
        public Image buttonBG;
        public Image buttonIcon;

        public TextMeshProUGUI buttonText;
        /// <summary>
        /// Stays null for buttons built through NewButton(templateKey, text, callback), and in that
        /// case Click only runs OnClick.
        /// </summary>
        private CommonButtonConfig config;

        [SerializeField]
        ProjectSchoolNs.I18nText tipsI18n;

        public string OverrideTips { get; set; }
        /// <summary>
        /// The getter reports false when no Button is assigned, while the setter writes to button
        /// directly.
        /// </summary>
        public bool interactable
        {
            get
            {
                if (button == null)
                {
                    return false;
                }
                return button.interactable;
            }
            set
            {
                button.interactable = value;
            }
        }

        /// <summary>
        /// Runs after the config's Click. NewButton(config, onClick) overwrites it with its onClick
        /// argument, which may be null.
        /// </summary>
        public Action OnClick;

        /// <summary>
        /// Set in OnDestroy so that Click does nothing once the component is being destroyed.
        /// </summary>
        bool isDestroy;


        private void OnDestroy()
        {
            isDestroy = true;
        }

        /// <summary>
        /// Falls back to the "CommonButton" template when config.templete is empty. It then applies
        /// the config through SetData, so text, icon, interactable state and audio all come from
        /// the config.
        /// </summary>
        public static CommonButton NewButton(CommonButtonConfig config, Action onClick = null)
        {
            var ui = ObjectTable.GetUIDataInstanceComponment<CommonButton>(!string.IsNullOrEmpty(config.templete) ? config.templete : "CommonButton", UILayer.MiddleUI);
            ui.SetData(config);
            ui.OnClick = onClick;
            return ui;
        }

        /// <summary>
        /// Writes the text straight into buttonText and skips any config. Because of that, no icon,
        /// condition or audio handling is applied, and the text is shown as given without an i18n
        /// lookup.
        /// </summary>
        public static CommonButton NewButton(string templateKey, string text, Action callback)
        {
            if (string.IsNullOrEmpty(templateKey))
            {
                templateKey = "CommonButton";
            }
            var ui = ObjectTable.GetUIDataInstanceComponment<CommonButton>(templateKey, UILayer.MiddleUI);
            if (ui.buttonText)
            {
                ui.buttonText.text = text;
            }
            ui.OnClick = callback;
            return ui;
        }

        public static CommonButton NewButton(string text, Action callback) => NewButton("CommonButton", text, callback);
        public static CommonButton NewButton(string text) => NewButton("CommonButton", text, null);

        public static CommonButton NewButtonPositive(string text, Action callback) => NewButton("CommonButtonPositive", text, callback);

        /// <summary>
        /// These shortcuts look up a fixed i18n key and pick the neutral, positive or negative
        /// template by its key.
        /// </summary>
        public static CommonButton NewConfirmButton(Action callback) => NewButton("CommonButton", Framework.I18nMgr.GetText("确定"), callback);
        public static CommonButton NewConfirmButtonPositive(Action callback) => NewButton("CommonButtonPositive", Framework.I18nMgr.GetText("确定"), callback);
        public static CommonButton NewConfirmButtonNegative(Action callback) => NewButton("CommonButtonNegative", Framework.I18nMgr.GetText("确定"), callback);
        public static CommonButton NewCancelButton() => NewButton("CommonButton", Framework.I18nMgr.GetText("取消"), null);
        public static CommonButton NewCancelButton(Action callback) => NewButton("CommonButton", Framework.I18nMgr.GetText("取消"), callback);
        public static CommonButton NewCloseButton(Action callback) => NewButton("CommonButton", Framework.I18nMgr.GetText("关闭"), callback);

        public static CommonButtonConfig NewConfig(string text, string icon, Action callback)
        {
            return new CommonButtonConfig(text, icon, callback);
        }

        public static CommonButtonConfig NewConfig(string text, Action callback = null)
        {
            return new CommonButtonConfig(text, callback);
        }
        public static CommonButtonConfig NewConfirmConfig(Action callback)
        {
            // Passes a non-null icon key, so SetData shows the icon object and asks SpriteTable
            // for that key. This is unlike NewConfig(text, callback), which hides the icon.
            var config = new CommonButtonConfig(Framework.I18nMgr.GetText("确定"), "", callback);
            return config;
        }
        public static CommonButtonConfig NewConfirmConfig()
        {
            return new CommonButtonConfig(Framework.I18nMgr.GetText("确定"), "", null);
        }
        public static CommonButtonConfig NewConfirmConfigPositive(Action callback = null)
        {
            var config = new CommonButtonConfig(Framework.I18nMgr.GetText("确定"), "", callback);
            // Only the template key differs from NewConfirmConfig. NewButton(config) reads it to
            // choose which prefab to instantiate.
            config.templete = "CommonButtonPositive";
            return config;
        }
        public static CommonButtonConfig NewConfirmConfigNegative(Action callback)
        {
            var config = new CommonButtonConfig(Framework.I18nMgr.GetText("确定"), "", callback);
            config.templete = "CommonButtonNegative";
            return config;
        }

        public static CommonButtonConfig NewConfigPositive(string text, Action callback = null)
        {
            var config = new CommonButtonConfig(text, "", callback);
            config.templete = "CommonButtonPositive";
            return config;
        }

        public static CommonButtonConfig NewConfigNegative(string text, Action callback)
        {
            var config = new CommonButtonConfig(text, "", callback);
            config.templete = "CommonButtonNegative";
            return config;
        }

        public static CommonButtonConfig NewCancelConfig()
        {
            return new CommonButtonConfig(Framework.I18nMgr.GetText("取消"), "", null);
        }
        public static CommonButtonConfig NewCancelConfig(Action callback)
        {
            return new CommonButtonConfig(Framework.I18nMgr.GetText("取消"), "", callback);
        }
        public static CommonButtonConfig NewCloseConfig()
        {
            return new CommonButtonConfig(Framework.I18nMgr.GetText("关闭"), "", null);
        }
        public static CommonButtonConfig NewCloseConfig(Action callback)
        {
            return new CommonButtonConfig(Framework.I18nMgr.GetText("关闭"), "", callback);
        }


        /// <summary>
        /// Registers Click once, for the lifetime of the component. When no Button is assigned,
        /// clicks are never wired.
        /// </summary>
        void Awake()
        {
            if (button != null)
            {
                button.onClick.AddListener(Click);
            }
        }

        public void SetData(string text, Sprite icon, Action callback)
        {
            if (buttonIcon)
            {
                // A null sprite converts to false, so the icon object is hidden. It is shown again
                // as soon as a sprite is given.
                buttonIcon.gameObject.SetActive(icon);
                buttonIcon.sprite = icon;
            }
            if (buttonText)
            {
                buttonText.text = text;
            }
            this.OnClick = callback;
        }

        public void SetData(CommonButtonConfig config, float disableTime)
        {
            SetData(config);
        }

        public void SetData(CommonButtonConfig config)
        {
            // The config is stored before the null check, so passing null clears an earlier config
            // and later clicks skip it, while the current visuals stay as they were.
            this.config = config;
            if (this.config == null)
            {
                return;
            }
            if (buttonIcon != null)
            {
                // Only a null key hides the icon; any other value is looked up in SpriteTable.
                if (config.buttonIcon == null)
                {
                    buttonIcon.gameObject.SetActive(false);
                }
                else
                {
                    buttonIcon.gameObject.SetActive(true);
                    buttonIcon.sprite = AssetNs.SpriteTable.GetSprite(config.buttonIcon);
                }
            }
            buttonText.text = config.GetText();
            if (config.InteractiveCondition != null)
            {
                (interactable, OverrideTips) = config.InteractiveCondition.CheckCondition(null);
            }
            if (config.CanInteract != null)
            {
                // The &= can only lower the state. For example, a condition that passes (true)
                // combined with CanInteract returning false leaves the button disabled.
                interactable &= config.CanInteract();
            }
            if (button && button.TryGetComponent(out ButtonEvent btne))
            {
                // The audio refs are overwritten only when set, so the template's own ButtonEvent
                // sounds stay in place otherwise.
                if (!string.IsNullOrEmpty(config.AudioClickUpEventRef))
                {
                    btne.Audio_ClickUp = config.AudioClickUpEventRef;
                }
                if (!string.IsNullOrEmpty(config.AudioClickDownEventRef))
                {
                    btne.Audio_ClickDown = config.AudioClickDownEventRef;
                }
            }
        }

        void Click()
        {
            if (isDestroy) return;
            config?.Click();
            OnClick?.Invoke();
        }

        /// <summary>
        /// When false, a tip is offered only while the button is not interactable.
        /// </summary>
        public bool alwaysShowTips = false;
        /// <summary>
        /// Example: an interactable button with alwaysShowTips false gives false, whatever the text
        /// is. A disabled button gives true only when GetTips returns a non-empty string.
        /// </summary>
        public bool Tipsable => (alwaysShowTips || !interactable) && !string.IsNullOrEmpty(GetTips());

        [PostI18nText]
        public string GetTips()
        {
            // OverrideTips, often filled from InteractiveCondition in SetData, takes precedence
            // over the serialized tipsI18n text.
            if (!string.IsNullOrEmpty(OverrideTips))
            {
                return OverrideTips;
            }
            return tipsI18n.GetText();
        }

        public GameObject GetTipsData()
        {
            // Builds a fresh tip object from GetTips on each call. DestoryTipsData is the matching
            // call that disposes of it.
            return TipsUtility.GetTextTips(GetTips());
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }
    }
}
