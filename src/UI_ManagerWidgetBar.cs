/*
 * Binds a fixed array of slot cells to a ManagementWidget. SetData swaps the event subscriptions,
 * rewires each button and redraws. Refresh shows one cell per widget slot and hides the rest, and
 * Highlight lights exactly one cell when the widget reports a highlight.
 */
using System.Collections.Generic;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 管理组织的管理核心槽位条：每个槽位一个格子，显示放入的物品图标，空槽显示空标记、锁定槽显示锁；
/// 点击格子在地图上高亮对应物品，组织通知高亮时对应格子闪一下
/// </summary>
public class UI_ManagerWidgetBar : MonoBehaviour
{
    [System.Serializable]
    public struct SlotElement
    {
        public Button button;
        public Image icon;
        public GameObject emptyMark;
        public GameObject lockMark;
        public GameObject highlight;
    }

    public SlotElement[] slotElements;

    private ManagementWidget widget;

    public void SetData(ManagementWidget widget)
    {
        // Unsubscribing from the previous widget first keeps a rebind from leaving old handlers
        // that would redraw this bar for another widget.
        if (this.widget != null)
        {
            this.widget.onItemChange -= Refresh;
            this.widget.OnHightLightItem -= Highlight;
        }
        this.widget = widget;
        if (widget != null)
        {
            widget.onItemChange += Refresh;
            widget.OnHightLightItem += Highlight;
        }
        for (int i = 0; i < slotElements.Length; i++)
        {
            // Copying the loop index gives each click handler its own slot number instead of the
            // final loop value.
            int index = i;
            var button = slotElements[i].button;
            if (button)
            {
                button.onClick.RemoveAllListeners();
                // The lambda reads this.widget when clicked, so it follows later rebinds and does
                // nothing once the bar is unbound.
                button.onClick.AddListener(() => this.widget?.HeightLightItem(index));
            }
        }
        Refresh();
    }

    private void OnDestroy()
    {
        // Unbinding on destroy removes the handlers that the widget still holds on this bar.
        SetData(null);
    }

    private void Refresh()
    {
        List<ManagementCoreSlot> slots = widget?.slots;
        for (int i = 0; i < slotElements.Length; i++)
        {
            var element = slotElements[i];
            // Cells beyond the widget's slot count are hidden through their button object, and so
            // are all cells when no widget is bound.
            var slot = slots != null && i < slots.Count ? slots[i] : null;
            bool show = slot != null;
            if (element.button)
            {
                element.button.gameObject.SetActive(show);
            }
            if (!show)
            {
                continue;
            }
            var item = slot.item;
            if (element.icon)
            {
                element.icon.sprite = item ? item.Icon : null;
                element.icon.gameObject.SetActive(item);
            }
            if (element.emptyMark)
            {
                // The empty mark needs both no item and an unlocked slot. The lock mark follows
                // the lock alone, so a locked slot holding an item shows its icon and the lock.
                element.emptyMark.SetActive(!item && !slot.isLock());
            }
            if (element.lockMark)
            {
                element.lockMark.SetActive(slot.isLock());
            }
            if (element.highlight)
            {
                // Every redraw clears any highlight left by an earlier Highlight call.
                element.highlight.SetActive(false);
            }
        }
    }

    private void Highlight(int index)
    {
        for (int i = 0; i < slotElements.Length; i++)
        {
            if (slotElements[i].highlight)
            {
                slotElements[i].highlight.SetActive(i == index);
            }
        }
    }
}
