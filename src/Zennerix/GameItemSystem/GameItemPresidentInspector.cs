/*
 * Shows one item's name, comments, contraband tag and a use hint, and closes itself on a later
 * click outside its rectangle. The static current field keeps one panel alive at a time, and
 * SetData destroys whatever panel it points to first. On destruction the panel marks itself so
 * that function calls are skipped, then raises OnClose.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using System;
using FrameworkNs;
using UnityEngine.EventSystems;

namespace Zennerix.GameItemSystem
{
    public class GameItemPresidentInspector : MonoBehaviour
    {
        public static GameItemPresidentInspector current;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Info;
        public TextMeshProUGUI contrabandTag;
        public GameObject UseText;

        public Action OnClose;
        GameItemInstance currentItem;
        bool firstClick;

        bool isDestroy;

        public void SetData(GameItemInstance currentItem)
        {
            if (current != null)
            {
                Helpers.DestroySelf(current.gameObject);
            }
            current = this;
            this.currentItem = currentItem;
            // The use hint appears only when the template has at least one FuncationOnPresidentBag
            // entry.
            UseText.SetActive(currentItem.template.FuncationOnPresidentBag!=null &&currentItem.template.FuncationOnPresidentBag.Length != 0);
            Name.text = currentItem.template.GetName();
            Info.text = currentItem.template.GetComments();
            contrabandTag.gameObject.SetActive(currentItem.template.isContraband);
            firstClick = true;
        }

        void OnClick(GameItemFuncation funcation)
        {
            if(funcation != null && !isDestroy)
            {
                funcation.InvokeFunc(currentItem);
            }
        }

        private void Update()
        {
            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                // The first left click after SetData is ignored, so the click that opened the
                // panel does not close it at once.
                if (!firstClick)
                {
                    CheckSecondUI(Module<InputModule>.Instance.MousePosition);
                    return;
                }
                firstClick = false;
            }
        }
        private void OnDestroy()
        {
            // Set before OnClose runs, so OnClick no longer invokes functions on the item.
            isDestroy = true;
            OnClose?.Invoke();
        }
        public void CheckSecondUI(Vector2 pos)
        {

            if (!RectTransformUtility.RectangleContainsScreenPoint(GetComponent<RectTransform>(), Module<InputModule>.Instance.MousePosition))
            {
                Helpers.DestroySelf(this.gameObject);
            }

        }
    }
}
