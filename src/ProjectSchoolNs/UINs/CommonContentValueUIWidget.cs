/*
 * A row showing a label, a value text and an optional icon, with an optional click button and a
 * red-point view. Awake wires the button to OnClick and resets the red point to zero, and
 * SetRedPointValue changes it later. The SetContent overloads combine the single-field setters.
 * Tips are available only when the Tips delegate is set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ProjectSchoolNs.UINs
{
    public class CommonContentValueUIWidget : MonoBehaviour, I_Tipsable
    {
        [SerializeField] private Image bgImg;
        [SerializeField] private Image iconImg;
        [SerializeField] private TMP_Text contentTxt;
        [SerializeField] private TMP_Text valueTxt;
        [SerializeField] private Button btn;
        [SerializeField] private ProjectSchoolNs.RedPointNs.RedPointView redPointView;
        public Image BgImg => bgImg;
        public Image IconImg => iconImg;
        public TMP_Text ContentTxt => contentTxt;
        public TMP_Text ValueTxt => valueTxt;
        public Button Btn => btn;
        public Action OnClick { get; set; }
        public Func<GameObject> Tips { get; set; }
        public bool Tipsable => Tips != null;
        public bool Visible { get => gameObject.activeSelf; set => gameObject.SetActive(value); }

        private void Awake()
        {
            if (btn)
            {
                // The listener calls OnClickBtn, which reads OnClick at click time, so OnClick may
                // be assigned after Awake or replaced later.
                btn.onClick.AddListener(OnClickBtn);
            }

            // redPointView is called without an assignment check here and in SetRedPointValue, so
            // the widget expects it to be assigned.
            redPointView.UpdateState(0);
        }

        private void OnClickBtn()
        {
            OnClick?.Invoke();
        }

        public void SetContent(string content, Sprite icon, string value)
        {
            SetContent(content);
            SetIcon(icon);
            SetValue(value);
        }

        /// <summary>
        /// Two-field form: the icon keeps whatever SetIcon last set.
        /// </summary>
        public void SetContent(string content, string value)
        {
            SetContent(content);
            SetValue(value);
        }

        public void SetContent(string content)
        {
            if (contentTxt)
            {
                contentTxt.text = content;
            }
        }

        public void SetIcon(Sprite icon)
        {
            if (!iconImg)
            {
                return;
            }
            // A null or destroyed sprite hides the icon object instead of showing an empty image.
            if (icon)
            {
                iconImg.gameObject.SetActive(true);
                iconImg.sprite = icon;
            }
            else
            {
                iconImg.gameObject.SetActive(false);
            }
        }

        public void SetValue(string value)
        {
            if (valueTxt)
            {
                valueTxt.text = value;
            }
        }

        public void SetRedPointValue(int value)
        {
            redPointView.UpdateState(value);
        }

        GameObject I_Tipsable.GetTipsData()
        {
            if (Tips != null)
            {
                return Tips();
            }

            return default;
        }
    }
}
