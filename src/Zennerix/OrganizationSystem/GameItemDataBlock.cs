/*
 * One toggleable cell in an item list: it shows an item's icon and, when the item has sources, a
 * sources mark, and it raises onToogleOn only when its toggle turns on.
 */
using System;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.OrganizationSystem
{
    public class GameItemDataBlock : MonoBehaviour
    {
        public Toggle toggle;
        public Image icon;
        public Action onToogleOn;
        public Image sourcesMark;

        private void Awake()
        {
            if (toggle != null)
            {
                // Clearing listeners first means OnValueChanged is the only handler on this
                // toggle, including any listeners set up in the editor.
                toggle.onValueChanged.RemoveAllListeners();
                toggle.onValueChanged.AddListener(OnValueChanged);
            }
        }

        public void SetData(GameItem item)
        {
            // A null item and the UniformWidgetPanel.empty placeholder are both shown as a blank
            // cell: the icon is hidden and so is the sources mark.
            if (item && item != UniformWidgetPanel.empty)
            {
                icon.sprite = item.Icon;
                icon.gameObject.SetActive(true);
                if(sourcesMark != null)
                {
                    // The mark is shown only when item.sources is non-null, and its sprite is
                    // replaced only in that case.
                    sourcesMark.gameObject.SetActive(item.sources != null);
                    if(item.sources != null)
                    {
                        sourcesMark.sprite = item.sources.GetIcon;
                    }
                }
            }
            else
            {
                icon.gameObject.SetActive(false);
                if(sourcesMark != null)
                {
                    sourcesMark.gameObject.SetActive(false);
                }
            }
        }
        
        private void OnValueChanged(bool arg0)
        {
            if (arg0)
            {
                onToogleOn?.Invoke();
            }
        }
    }
}
