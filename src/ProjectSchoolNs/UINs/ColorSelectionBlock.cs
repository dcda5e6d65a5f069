/*
 * Saturation/value picking area. The handle's position inside its parent maps x to saturation and
 * y to value, while the hue is kept from the current color. Clicks and drags move the handle to
 * the pointer, UpdatePos nudges it by an offset, and SetColor places it from a given color.
 * OnUpdateColor reports each change.
 */
using FrameworkNs;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityExtensions;

namespace ProjectSchoolNs.UINs
{
    public class ColorSelectionBlock : MonoBehaviour, IPointerClickHandler, IDragHandler
    {
        [SerializeField]
        private RectTransform handle;

        private Color color;
        public Color Color => color;
        public event Action<Color> OnUpdateColor;


        private void UpdateColor()
        {
            Vector2 vec2 = Module<InputModule>.Instance.MousePosition;
            var rect = handle.parent.rectTransform().rect.size;
            handle.transform.position = vec2;
            vec2 = handle.anchoredPosition;
            // The 0.01 lower bound keeps s and v above zero. At zero, RGBToHSV returns a hue of 0,
            // and the next read of h from color would lose the chosen hue.
            vec2.x = Mathf.Clamp(vec2.x, 0.01f, rect.x);
            vec2.y = Mathf.Clamp(vec2.y, 0.01f, rect.y);
            handle.anchoredPosition = vec2;


            Color.RGBToHSV(color, out var h, out _, out _);
            // Example: x = 50 in a 200-wide parent gives a saturation of 0.25.
            var s = vec2.x / rect.x;
            var v = vec2.y / rect.y;
            Color.HSVToRGB(h, s, v);
            color = Color.HSVToRGB(h, s, v);

            OnUpdateColor?.Invoke(color);
        }

        public void UpdatePos(Vector2 offset)
        {
            var rect = handle.parent.rectTransform().rect.size;
            handle.transform.position += new Vector3(offset.x, offset.y);
            var vec2 = handle.anchoredPosition;
            vec2.x = Mathf.Clamp(vec2.x, 0.01f, rect.x);
            vec2.y = Mathf.Clamp(vec2.y, 0.01f, rect.y);
            handle.anchoredPosition = vec2;

            Color.RGBToHSV(color, out var h, out _, out _);
            var s = vec2.x / rect.x;
            var v = vec2.y / rect.y;
            Color.HSVToRGB(h, s, v);
            var newColor = color;
            color = Color.HSVToRGB(h, s, v);

            // newColor holds the color from before the move, so listeners are notified only when
            // the color actually changed.
            if (newColor.Equals(color))
                return;

            OnUpdateColor?.Invoke(color);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            UpdateColor();
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            UpdateColor();
        }

        public void SetColor(Color color, bool notifyChanged)
        {
            this.color = color;
            Color.RGBToHSV(color, out _, out var s, out var v);

            var rect = handle.transform.parent.rectTransform().rect.size;
            // The inverse of the mapping in UpdateColor: the handle sits at parent size times (s,
            // v).
            handle.rectTransform().anchoredPosition = rect * new Vector2(s, v);
            if (notifyChanged)
                OnUpdateColor?.Invoke(color);
        }
    }
}
