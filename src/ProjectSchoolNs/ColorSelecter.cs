/*
 * Swatch button that opens a ColorPickerUI and mirrors its picks. Each picked colour updates the
 * swatch and currentColor and is forwarded to onColorChanged.
 */
using Zennerix;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class ColorSelecter : MonoBehaviour
    {
        [SerializeField] Button selectButton;
        [SerializeField] private ColorPickerUI picker;

        public Color currentColor;

        public System.Action<Color> onColorChanged;

        [SerializeField] Graphic colorShower;
        public List<Color> templeteColor;

        void Test()
        {
            Init("测试", Color.red, new List<Color>() { Color.red, Color.cyan, Color.blue, Color.magenta }, c => Debug.Log(c));
        }

        /// <summary>
        /// A null template list keeps the previous one, but the callback is always replaced, even
        /// by null. The currentColor parameter shadows the field, so the field changes only through
        /// a pick or SetColor.
        /// </summary>
        public void Init(string title,Color currentColor, List<Color> TempleteColor = null, System.Action<Color> OnColorChanged = null)
        {
            if (TempleteColor!=null)
            {
                this.templeteColor = TempleteColor;
            }
            this.onColorChanged = OnColorChanged;
            

            picker.Init(title,currentColor, templeteColor, OnPickColorChanged);
            // Clearing first keeps repeated Init calls from stacking OpenPicker listeners.
            selectButton.onClick.RemoveAllListeners();
            selectButton.onClick.AddListener(OpenPicker);
            colorShower.color = currentColor;
        }

        void OpenPicker()
        {
            picker.OpenPanel();
        }

        public void OnPickColorChanged(Color newColor)
        {
            colorShower.color = newColor;
            currentColor = newColor;
            onColorChanged?.Invoke(currentColor);
        }

        /// <summary>
        /// Updates the swatch, the field and the picker together; NotifyChanged is also passed on
        /// to the picker.
        /// </summary>
        public void SetColor(Color newColor,bool NotifyChanged=false)
        {
            this.currentColor = newColor;
            colorShower.color = newColor;
            picker.SetColor(newColor, NotifyChanged);
            if (NotifyChanged)
            {
                onColorChanged?.Invoke(this.currentColor);
            }
        }
    }
}
