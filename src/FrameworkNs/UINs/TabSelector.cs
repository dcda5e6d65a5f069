using UnityEngine;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// Steps through the titles of a TabControl (previous / next); with loop it wraps around at
    /// the ends.
    /// </summary>
    public class TabSelector : MonoBehaviour
    {
        [SerializeField] private TabControl tabControl;
        [SerializeField] private bool loop;

        private TabControl Control => tabControl ? tabControl : tabControl = GetComponentInParent<TabControl>();

        public bool CanSelectNext()
        {
            var control = Control;
            return control && control.TabTitles.Count > 0 && (loop || !control.IsSelectLast);
        }

        public bool CanSelectPrevious()
        {
            var control = Control;
            return control && control.TabTitles.Count > 0 && (loop || !control.IsSelectFirst);
        }
    }
}
