using UnityEngine;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// The page a TabTitle shows: active while its title is on.
    /// </summary>
    public class TabPage : MonoBehaviour
    {
        [SerializeField] private string tabPageName;
        [SerializeField] private TabEvents events = new TabEvents();

        /// <summary>
        /// The name TabControl.SelectTab(string) looks for; the object's name when none is set.
        /// </summary>
        public string TabPageName
        {
            get => string.IsNullOrEmpty(tabPageName) ? gameObject.name : tabPageName;
            set => tabPageName = value;
        }

        public TabEvents Events => events;

        internal void SetOpen(bool isOn)
        {
            gameObject.SetActive(isOn);
            if (isOn)
            {
                OnOpen();
            }
            else
            {
                OnClose();
            }
            events.Notify(isOn);
        }

        /// <summary>
        /// Shows the page by itself, outside a TabControl.
        /// </summary>
        public void Open()
        {
            SetOpen(true);
        }

        public void Close()
        {
            SetOpen(false);
        }

        /// <summary>
        /// Runs when the page opens, after it is shown.
        /// </summary>
        protected virtual void OnOpen()
        {
        }

        /// <summary>
        /// Runs when the page closes, after it is hidden.
        /// </summary>
        protected virtual void OnClose()
        {
        }
    }
}
