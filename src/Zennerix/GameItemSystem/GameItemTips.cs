/*
 * Shows a tooltip for an item stack, an item instance or a bare item template, and closes it on a
 * left click that does not hit the tooltip itself. The static current field keeps one tooltip
 * alive, and each SetData overload destroys the tooltip it points to before taking its place. The
 * instance overload checks the school bag and focus mode to decide whether to offer use or warn
 * about contraband, and it rebuilds the sources block. The template overload has no instance to
 * check and always hides use.
 */
using UnityEngine;
using TMPro;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using UnityEngine.UI;
using ProjectSchoolNs.FocusNs;
using UnityEngine.EventSystems;

namespace Zennerix.GameItemSystem
{
    public class GameItemTips : MonoBehaviour
    {
        public static GameItemTips current;
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Info;
        public GameObject contrabandTag;
        public GameObject Use;
        public GameObject ContrabandText;

        public Action OnClose;
        GameItemInstance currentItemInstance;
        GameItem currentItem;
        public Transform sourcesRoot;


        public void SetData(ItemStack itemStack)
        {
            // An invalid stack leaves the tooltip unchanged and does not register it as current.
            if (!itemStack.IsValid) { return; }
            SetData(itemStack.GameItem);
        }
        public void SetData(GameItemInstance currentItem)
        {
            if (current != null)
            {
                Helpers.DestroySelf(current.gameObject);
            }
            current = this;
            currentItemInstance = currentItem;
            this.currentItem = currentItem.template;
            // Use is offered only for an item in the school bag whose template has bag functions,
            // and never in focus mode.
            Use.SetActive(Module<SchoolBagModule>.Instance.SchoolgameItem.Contains(currentItem) && currentItem.template.FuncationOnPresidentBag != null && currentItem.template.FuncationOnPresidentBag.Length != 0 && !FrameworkNs.Singleton<FocusManager>.Instance.IsFocusMode);
            // The contraband warning covers contraband held outside the school bag and is hidden
            // in focus mode.
            if (currentItem.template.isContraband && !Module<SchoolBagModule>.Instance.SchoolgameItem.Contains(currentItem) && !FrameworkNs.Singleton<FocusManager>.Instance.IsFocusMode)
            {
                ContrabandText.gameObject.SetActive(true);
            }
            else
            {
                ContrabandText.gameObject.SetActive(false);
            }
            Name.text = currentItem.template.GetName();
            Info.text = currentItem.template.GetComments();
            contrabandTag.gameObject.SetActive(currentItem.template.isContraband);

            // Old source entries are removed even when the new template has no sources, so none
            // from a previous item remain.
            Helpers.DestroyAllChild(sourcesRoot);
            if (currentItem.template.sources != null)
            {
                // The sources block is moved under sourcesRoot, which is cleared first.
                var uiBlock = currentItem.template.sources.GetSourcesUIBlock();
                uiBlock.transform.SetParent(sourcesRoot);
            }
        }

        public void SetData(GameItem currentItem)
        {
            if (current != null)
            {
                Helpers.DestroySelf(current.gameObject);
            }
            current = this;
            this.currentItem = currentItem;
            Use.SetActive(false);
            // Without an instance the bag cannot be checked, so only contraband status and focus
            // mode decide whether the warning shows.
            ContrabandText.gameObject.SetActive(currentItem.isContraband && !FrameworkNs.Singleton<FocusManager>.Instance.IsFocusMode);
            Name.text = currentItem.GetName();
            Info.text = currentItem.GetComments();
            contrabandTag.gameObject.SetActive(currentItem.isContraband);
        }
        private void Update()
        {
            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                CheckSecondUI(Module<InputModule>.Instance.MousePosition);
            }
        }
        private void OnDestroy()
        {
            OnClose?.Invoke();
        }

        public void CheckSecondUI(Vector2 pos)
        {
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.pressPosition = pos;
            eventData.position = pos;
            List<RaycastResult> list = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, list);
            bool haveParent = false;
            if (list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Only a hit whose gameObject is this object itself keeps the tooltip open. A
                    // hit on a child graphic or on anything else destroys it, and so does no hit
                    // at all.
                    if (list[i].gameObject == this.gameObject)
                    {
                        haveParent = true;
                    }
                }

                if (!haveParent)
                {
                    Helpers.DestroySelf(this.gameObject);
                }
            }
            else
            {
                Helpers.DestroySelf(this.gameObject);
            }
        }
    }
}
