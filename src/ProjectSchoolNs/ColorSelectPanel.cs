/*
 * Popup of toggles for picking one of count items. Init sizes a reusable pool of toggles cloned
 * from a template and reports clicks through onSelectElement. Confirm hides the panel and passes
 * the stored index to onConfirm. selectIndex changes only through SelectItem, so a click alone
 * reaches onSelectElement without updating it.
 */
using Zennerix;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions;
namespace ProjectSchoolNs
{
    public class ColorSelectPanel: MonoBehaviour
    {
        /// <summary>
        /// Pooled toggles, kept across Init calls and hidden rather than destroyed when count
        /// shrinks.
        /// </summary>
        List<Toggle> items = new();
        [SerializeField] ToggleGroup toggleGroup;
        [SerializeField] Toggle itemPrefab;
        [SerializeField] TMPro.TMP_Text titleText;
        [SerializeField] Button confirmBtn;
        [SerializeField] UnityExtensions.Tween.TweenPlayer Tween;

        int selectIndex;

        Action<int> onConfirm;
        Action<int,Toggle> onSelectElement;

        private void Awake()
        {
            if (confirmBtn != null)
            {
                confirmBtn.onClick.AddListener(Confirm);
            }
        }

        public void SetConfirmText(string text)
        {
            if (confirmBtn != null)
            {
                TMPro.TMP_Text btntext= confirmBtn.GetComponentInChildren<TMPro.TMP_Text>();
                if (btntext!=null)
                {
                    btntext.text = text;
                }
            }
        }

        public void Init(string title, int count, Action<int,Toggle> onInitElement, Action<int,Toggle> onSelectElement, Action<int> onConfirm)
        {
            titleText.text = title;
            this.onConfirm = onConfirm;
            this.onSelectElement = onSelectElement;
            // Only the shortfall is instantiated: with 3 pooled toggles and count 5, indices 3 and
            // 4 are created, parented beside the template.
            for (int i = items.Count; i < count; i++)
            {
                // Copy of the loop variable, so each listener keeps its own index instead of
                // sharing the last value.
                int index = i;
                var item = GameObject.Instantiate(itemPrefab);
                item.transform.SetParent(itemPrefab.transform.parent,false);
                
                // Only a toggle turning on is reported.
                item.onValueChanged.AddListener(ison => {
                    if (ison)
                    {
                        NotifySelect(index);
                    }
                    });
                items.Add(item);
            }

            for (int i= count; i <items.Count; i++)
            {
                if (items[i])
                {
                    items[i].gameObject.SetActive(false);
                }
            }

            // The first count toggles are shown and handed to onInitElement to set up.
            for (int i = 0; i < count; i++)
            {
                var item = items[i];
                if (item)
                {
                    item.gameObject.SetActive(true);
                    int index = i;
                    onInitElement?.Invoke(index, item);
                }
            }
        }

        /// <summary>
        /// Plays the tween forward, shows the panel and moves it to the given transform's world
        /// position.
        /// </summary>
        public void ShowInSelectable(Transform selectable)
        {
            Tween.SetForwardDirectionAndEnabled();
            this.gameObject.SetActive(true);
            
            (this.gameObject.transform as RectTransform).position = selectable.position;
        }

        void NotifySelect(int index)
        {
            onSelectElement?.Invoke(index,items[index]);
        }

        public void SelectItem(int index, bool notifySelect)
        {
            if (items.Count <= 0)
            {
                return;
            }
            // Out-of-range indices are clamped: with 5 items, 9 becomes 4 and -1 becomes 0.
            index = Mathf.Clamp(index, 0, items.Count - 1);
            selectIndex = index;
            // Setting isOn fires onValueChanged and so reaches onSelectElement;
            // SetIsOnWithoutNotify selects silently.
            if (notifySelect)
            {
                items[selectIndex].isOn = true; 
            }
            else
            {
                items[selectIndex].SetIsOnWithoutNotify(true);
            }
        }

        public void Confirm()
        {
            // The panel is hidden before the callback runs.
            this.gameObject.SetActive(false);
            onConfirm?.Invoke(selectIndex);
        }
    }
}
