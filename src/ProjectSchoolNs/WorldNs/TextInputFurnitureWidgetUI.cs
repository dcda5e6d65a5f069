/*
 * Editing UI for a TextInputFurniture: an input field and a colour selecter, both bound to the
 * furniture given in SetData. Text edits pass through a word filter, and each edit and colour
 * change is written straight into the furniture.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class TextInputFurnitureWidgetUI : FurnitureBehaviourUI
    {
        public TextInputFurniture current => (TextInputFurniture) data;
        public TMP_InputField inputer;
        public ColorSelecter selecter;

        public override void SetData(FurnitureBehaviour data)
        {
            base.SetData(data);
            // The text is set without notification before the listener is attached, so loading the
            // current text doesn't write it back. Clearing the listeners keeps exactly one when
            // SetData runs again for another object.
            inputer.SetTextWithoutNotify(current.data.data);
            inputer.onValueChanged.RemoveAllListeners();
            inputer.onValueChanged.AddListener(SetText);
            var c = current.data.color;
            selecter.Init(FrameworkNs.Framework.I18nMgr.GetText("字体颜色"), current.data.color,
                          null, ChangeColor);
            selecter.SetColor(c);
            selecter.onColorChanged = ChangeColor;
        }

        void ChangeColor(Color obj)
        {
            current.SetColor(obj);
        }

        public void SetText(string data)
        {
            // The filter works on the string by ref, so the furniture receives the filtered text.
            Singleton<GreenGameManager>.Instance.TryReplaceDirtyWord(ref data);
            current.SetText(data);
        }
    }
}
