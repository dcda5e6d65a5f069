/*
 * Hosts a per-target custom panel inside the object inspector. SetTarget accepts only
 * I_CustomInspectorObject targets, closes the panel shown for the previous target, then opens the
 * panel at the target's path, creating it once and caching it by path in subPanel. The target
 * fills the panel through SetPanelData before the panel is opened. The close button of each panel
 * forwards to the callback given through SetCloseCallback, and it is interactable only while such
 * a callback is set.
 */
namespace ProjectSchoolNs.UINs
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class CustomInspector : MonoBehaviour, IObjectInspector
    {
        private I_CustomInspectorObject current = null;

        private Item currentItem = null;
        private Dictionary<string, Item> subPanel = null;

        private System.Action onClickClose;

        public void OnShow()
        {
            this.gameObject.SetActive(true);
        }

        public void OnHide()
        {
            this.gameObject.SetActive(false);
        }

        public void SetTarget(object target)
        {
            if (target is not I_CustomInspectorObject customInspectorObject)
            {
                return;
            }

            // The cache is created on the first accepted target; a target of any other type
            // returns before this point and changes nothing.
            this.subPanel ??= new Dictionary<string, Item>();

            this.current = customInspectorObject;

            // The previous panel is closed and deactivated even when the new target has no path,
            // so such a target leaves no panel shown.
            if (currentItem is not null
             && currentItem.Panel)
            {
                currentItem.Panel.ClosePanel();
                currentItem.Panel.gameObject.SetActive(false);
            }

            string path = this.current.GetCustomInspectorPath;

            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            // A cached entry is rebuilt when its panel reference compares equal to null, as a
            // destroyed Unity object does.
            if (!subPanel.TryGetValue(path, out this.currentItem)
             || this.currentItem.Panel == null)
            {
                var panel = Zennerix.ObjectTable.GetUIDataInstanceComponment<UIPanelBase>(path, UILayer.MiddleUI);
                this.currentItem = new()
                {
                    Panel = panel,
                    CloseBtn = panel.GetComponentInChildren<FocusNs.CloseWindowBtnFE>()?.GetComponent<Button>()
                };
                subPanel[path] = this.currentItem;

                panel.gameObject.SetActive(true);
                panel.transform.SetParent(this.transform, false);
                panel.transform.localScale = Vector3.one;

                if (this.currentItem.CloseBtn)
                {
                    // The listener is added only when the entry is built, so a cached panel never
                    // gets a second listener.
                    this.currentItem.CloseBtn.onClick.AddListener(this.OnClickClose);
                }
            }

            this.currentItem.Panel.gameObject.SetActive(true);
            this.current.SetPanelData(this.currentItem.Panel);
            this.currentItem.Panel.OpenPanel();

            if (this.currentItem.CloseBtn)
            {
                this.currentItem.CloseBtn.interactable = this.onClickClose is not null;
            }
        }

        private void OnClickClose() => onClickClose?.Invoke();

        void IObjectInspector.SetCloseCallback(System.Action onClickClose)
        {
            this.onClickClose = onClickClose;

            if (this.currentItem is not null
                && this.currentItem.CloseBtn)
            {
                this.currentItem.CloseBtn.interactable = onClickClose is not null;
            }
        }

        private class Item
        {
            public UIPanelBase Panel;
            public Button CloseBtn;
        }
    }
}
