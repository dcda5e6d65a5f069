/*
 * Shows one character tag in `TagSelectPanel`'s list. A click reports this item through
 * `OnSelect`. The owner decides whether it is selected and calls `SetSelected` to update the
 * marker.
 */
using System;
using ProjectSchoolNs.TagBuffNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class SelectTagItem : MonoBehaviour
    {
        public Button SelectBtn;

        public CharacterTagBlock Block;

        public GameObject SelectGo;

        [NonSerialized]
        public Tag TagAsset;

        public Action<SelectTagItem> OnSelect;

        private void Awake()
        {
            if (SelectBtn)
            {
                SelectBtn.onClick.AddListener(Select);
            }
        }


        public void SetData(Tag tag, bool isSelect)
        {
            // `TagAsset` is what the panel reads back to find the tag id when this item is
            // clicked.
            TagAsset = tag;
            Block.SetData(tag);
            SelectGo.SetActive(isSelect);
        }

        private void Select()
        {
            OnSelect?.Invoke(this);
        }

        /// <summary>
        /// Only toggles the marker; the selection state itself is held by the owner.
        /// </summary>
        public void SetSelected(bool isSelect)
        {

            SelectGo.SetActive(isSelect);
        }
    }
}
