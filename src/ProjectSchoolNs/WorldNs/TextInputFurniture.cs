/*
 * Placed furniture that shows editable text in a chosen colour. Its state lives in a WidgetData
 * struct that SavePO writes as JSON and LoadPO reads back and applies to the TextMeshPro.
 * GetUIWidget names the editing UI type, and OnInit sets a localized placeholder text.
 */
using System;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class TextInputFurniture: FurnitureBehaviour
    {
        [SerializeField]
        public struct WidgetData
        {
            public string data;
            public Color color;
        }
        
        public TextMeshPro text;
        public WidgetData data;

        public override Type GetUIWidget()
        {
            return typeof(TextInputFurnitureWidgetUI);
        }

        public override void LoadPO(string str)
        {
            base.LoadPO(str);
            // An empty or null save string leaves the current data and display as they are.
            if (!string.IsNullOrEmpty(str))
            {
                data = JsonUtility.FromJson<WidgetData>(str);
                SetText(data.data);
                SetColor(data.color);
            }
        }

        public override string SavePO()
        {
            return JsonUtility.ToJson(data);
        }

        protected override void OnInit()
        {
            base.OnInit();
            data.data = FrameworkNs.Framework.I18nMgr.GetText("输入内容...");
            SetText(data.data);
            SetColor(data.color);
        }

        /// <summary>
        /// SetText and SetColor write both the saved struct and the visible TextMeshPro, so what
        /// gets saved always matches what is shown.
        /// </summary>
        public void SetText(string data)
        {
            this.data.data = data;
            text.text = data;
        }

        public void SetColor(Color color)
        {
            data.color = color;
            text.color = color;
        }
    }
}
