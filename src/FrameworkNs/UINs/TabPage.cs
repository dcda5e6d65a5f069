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
            events.Notify(isOn);
        }
    }
}
