/*
 * A button that shows an optional text label and icon, runs a stored callback when pressed, and
 * serves hover tips. The SetData overloads fill the label and icon, and some of them also replace
 * the callback; the overloads without a callback keep the one set earlier. OnPress runs the base
 * press handling and then the callback. Tips come from the I_Tipsable members, which choose
 * between delegate and localized-text sources and prefer the non-interactive ones while the button
 * is not interactable.
 */
using System;
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ProjectSchoolNs.RedPointNs;

namespace ProjectSchoolNs.UINs
{
    public class CButton : SButton, I_Tipsable
    {
        [SerializeField] private TMP_Text contentTxt;
        [SerializeField] private Image iconImg;
        [SerializeField] private I18nText tipsI18n;
        [SerializeField] private I18nText nonInteraciveTipsI18n;
        [SerializeField] private RedPointDisplay redPointDisplay;

        public RedPointDisplay RedPointDisplay => redPointDisplay;
        public TMP_Text ContentTxt => contentTxt;
        public Image IconImg => iconImg;
        public I18nText Tips { get => tipsI18n; set => tipsI18n = value; }
        public I18nText NonInteraciveTipsI18n { get => nonInteraciveTipsI18n; set => nonInteraciveTipsI18n = value; }
        public Func<GameObject> OnGetTips { get; set; }
        public Func<GameObject> OnNonInteractiveGetTips { get; set; }

        private Action callback;

        public void SetCallback(Action callback)
        {
            this.callback = callback;
        }

        public void SetData(string content)
        {
            if (contentTxt)
            {
                contentTxt.text = content;
                // The label object is hidden for null or empty text, so SetData("") collapses the
                // label instead of showing a blank one.
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
        }

        public void SetData(string content, Action callback)
        {
            if (contentTxt)
            {
                contentTxt.text = content;
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
            this.callback = callback;
        }

        /// <summary>
        /// Icon-only form: the label is always hidden, even if it held text before.
        /// </summary>
        public void SetData(Sprite icon)
        {
            if (contentTxt)
            {
                contentTxt.gameObject.SetActive(false);
            }
            if (iconImg)
            {
                iconImg.sprite = icon;
                // Sprite converts to bool through Unity's object test, so a null or destroyed
                // sprite hides the icon object.
                iconImg.gameObject.SetActive(icon);
            }
        }

        public void SetData(Sprite icon, Action callback)
        {
            if (contentTxt)
            {
                contentTxt.gameObject.SetActive(false);
            }
            if (iconImg)
            {
                iconImg.sprite = icon;
                iconImg.gameObject.SetActive(icon);
            }
            this.callback = callback;
        }

        public void SetData(string content, Sprite icon, Action callback)
        {
            if (contentTxt)
            {
                contentTxt.text = content;
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
            if (iconImg)
            {
                iconImg.sprite = icon;
                iconImg.gameObject.SetActive(icon);
            }
            this.callback = callback;
        }

        public void SetData(string content, Sprite icon)
        {
            if (contentTxt)
            {
                contentTxt.text = content;
                contentTxt.gameObject.SetActive(!string.IsNullOrEmpty(content));
            }
            if (iconImg)
            {
                iconImg.sprite = icon;
                iconImg.gameObject.SetActive(icon);
            }
        }

        protected override void OnPress()
        {
            // Base press handling runs before the callback, and a null callback is skipped.
            base.OnPress();
            callback?.Invoke();
        }

        /// <summary>
        /// True when any tip source exists; the two non-interactive sources count only while
        /// interactable is false.
        /// </summary>
        bool I_Tipsable.Tipsable => OnGetTips != null
            || !interactable && OnNonInteractiveGetTips != null
            || tipsI18n.IsValid
            || !interactable && nonInteraciveTipsI18n.IsValid;

        /// <summary>
        /// Sources are tried in this order: the non-interactive delegate (only when not
        /// interactable), OnGetTips, the non-interactive text (only when not interactable), then
        /// tipsI18n. For example, a disabled button with both OnGetTips and a valid
        /// nonInteraciveTipsI18n returns OnGetTips' object. Returns null when no source applies.
        /// </summary>
        GameObject I_Tipsable.GetTipsData()
        {
            if (!interactable && OnNonInteractiveGetTips != null)
            {
                return OnNonInteractiveGetTips();
            }

            if (OnGetTips != null)
            {
                return OnGetTips();
            }

            if (!interactable && nonInteraciveTipsI18n.IsValid)
            {
                return TipsUtility.GetTextTips(nonInteraciveTipsI18n.GetText());
            }
            
            if (tipsI18n.IsValid)
            {
                return TipsUtility.GetTextTips(tipsI18n.GetText());
            }
            
            return null;
        }
    }
}
