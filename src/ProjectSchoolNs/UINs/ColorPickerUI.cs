/*
 * Colour picker panel combining a row of template swatches, a hue slider and a saturation/value
 * block, all kept in step with the single color field. Each user change is reported through
 * onColorChanged. Init builds the swatches and must run before the panel is used. Refresh pushes
 * the current color back into the slider, the SV material and the block without firing their
 * change handlers, which keeps updates from looping. A left click outside the panel's rect closes
 * it.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;
using CydaLin;

namespace ProjectSchoolNs.UINs
{
    public class ColorPickerUI : UIPanelBase
    {
        [SerializeField] ToggleGroup toggleGroup;
        [SerializeField] Toggle colorBlockPrefab;
        [SerializeField] RectTransform colorBlockRoot;
        [SerializeField] TMP_Text titleText;
        [SerializeField] Image customColor_SV;
        [SerializeField] Slider customColor_H;
        [SerializeField] ColorSelectionBlock colorSelectionBlock;
        [NonSerialized]
        public List<Color> TempleteColor;
        List<Toggle> items = new List<Toggle>();
        [NonSerialized]
        public Color color;
        [NonSerialized]
        public Action<Color> onColorChanged;

        bool OnDrag;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Subscribed only while the panel is enabled, so block changes reach OnUpdateColor
            // only while it is shown.
            colorSelectionBlock.OnUpdateColor += OnUpdateColor;
        }

        protected override void OnDisable()
        {
            colorSelectionBlock.OnUpdateColor -= OnUpdateColor;
            base.OnDisable();
        }

        public void Init(string title, Color currentColor, List<Color> templeteColor, Action<Color> OnColorChanged)
        {
            onColorChanged = OnColorChanged;
            if (titleText)
                titleText.text = title;

            TempleteColor = templeteColor;

            color = currentColor;

            // Keeps the slider's hue inside 0.01..0.99, so it never sits on 0 or 1, which HSV
            // treats as the same red hue.
            customColor_H.minValue = 0.01f;
            customColor_H.maxValue = 0.99f;
            customColor_H.onValueChanged.RemoveAllListeners();
            customColor_H.onValueChanged.AddListener(OnDragHHandle);

            // Swatches are rebuilt on each Init: old children are destroyed and items is replaced,
            // so items[i] matches TempleteColor[i].
            items = new List<Toggle>();

            colorBlockRoot.DestoryAllChild();
            for (int i = 0; i < TempleteColor.Count; i++)
            {
                // A per-iteration copy, so each toggle's listener captures its own index rather
                // than the shared loop variable.
                var index = i;
                var tg = GameObject.Instantiate(colorBlockPrefab);
                tg.transform.SetParent(colorBlockRoot);
                tg.transform.Find("icon").GetComponent<Image>().color = TempleteColor[i];
                tg.transform.localScale = Vector3.one;
                tg.group = toggleGroup;
                tg.onValueChanged.AddListener((ison) =>
                {
                    // Only the toggle being switched on acts; a toggle switched off by the group
                    // is ignored.
                    if (ison)
                    {
                        SetTempleteColor(index);
                    }
                });
                items.Add(tg);
            }

            Refresh();
        }

        public override void OpenPanel()
        {
            base.OpenPanel();
            Refresh();
        }

        private void Update()
        {
            // Checked only on the frame the left button goes down. Debug.DrawLine draws the tested
            // rect as a diagonal for debugging.
            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                var rect = GetWorldRect(transform.rectTransform());
                Debug.DrawLine(rect.position, rect.position + rect.size);
                var pos = Module<InputModule>.Instance.MousePosition;
                if (!rect.Contains(pos))
                {
                    this.ClosePanel();
                }
            }
        }

        /// <summary>
        /// Builds a rect from the world bottom-left corner and the rect size scaled by lossyScale;
        /// for example, a 200x100 rect at scale 0.5 gives a 100x50 rect. Rotation is not taken into
        /// account.
        /// </summary>
        public static Rect GetWorldRect(RectTransform rectTransform)
        {
            var corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            Vector3 bottomLeft = corners[0];
            Vector2 size = new Vector2(rectTransform.lossyScale.x * rectTransform.rect.size.x, rectTransform.lossyScale.y * rectTransform.rect.size.y);

            return new Rect(bottomLeft, size);
        }

        void OnDragHHandle(float value)
        {
            // Keeps the saturation and value of the current color and swaps in the slider's hue.
            Color.RGBToHSV(color, out var h, out var s, out var v);
            h = value;
            SetColor(Color.HSVToRGB(h, s, v));
            Refresh();
            onColorChanged?.Invoke(color);
        }

        void OnUpdateColor(Color color)
        {
            SetColor(color);
            Refresh();
            onColorChanged?.Invoke(color);
        }

        void Refresh()
        {
            // SetValueWithoutNotify and SetColor(..., false) keep this from re-entering
            // OnDragHHandle or OnUpdateColor.
            Color.RGBToHSV(color, out var h, out _, out _);
            customColor_SV.material.SetFloat("_H", h);
            customColor_H.SetValueWithoutNotify(h);
            colorSelectionBlock.SetColor(color, false);
        }

        /// <summary>
        /// Selecting a swatch switches the other toggles off without firing their listeners, then
        /// reports the template color.
        /// </summary>
        void SetTempleteColor(int index)
        {
            color = TempleteColor[index];
            for (int i = 0; i < items.Count; i++)
            {
                if (i != index)
                {
                    items[i].SetIsOnWithoutNotify(false);
                }
            }
            Refresh();
            onColorChanged?.Invoke(color);
        }

        public void SetColor(Color newColor, bool NotifyChanged = false)
        {
            color = newColor;
            // Any template equal to the new color is switched on and every other one off. IndexOf
            // returns the first match, so duplicate templates all map to the first of their
            // toggles.
            foreach (var _color in TempleteColor)
            {
                if (_color == newColor)
                {
                    items[TempleteColor.IndexOf(_color)].SetIsOnWithoutNotify(true);
                }
                else
                {
                    items[TempleteColor.IndexOf(_color)].SetIsOnWithoutNotify(false);
                }
            }
            Refresh();
            // NotifyChanged defaults to false; OnDragHHandle and OnUpdateColor invoke
            // onColorChanged themselves after calling this.
            if (NotifyChanged) onColorChanged?.Invoke(color);
        }
    }
}
