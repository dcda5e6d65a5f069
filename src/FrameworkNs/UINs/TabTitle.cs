using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FrameworkNs.UINs
{
    /// <summary>
    /// A tab button. In a TabControl a click selects it (and so closes the other titles); alone it
    /// switches on and off like a toggle. Its page, if any, is shown while it is on.
    /// </summary>
    public class TabTitle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [SerializeField] protected TabPage page;
        [SerializeField] private TabEvents events = new TabEvents();

        private bool isOn;

        /// <summary>
        /// The control that the title was added to.
        /// </summary>
        public TabControl Control { get; internal set; }

        public TabPage TabPage
        {
            get => page;
            set => page = value;
        }

        public TabEvents Events => events;

        /// <summary>
        /// Whether the title is shown.
        /// </summary>
        public bool Visible
        {
            get => gameObject.activeSelf;
            set => gameObject.SetActive(value);
        }

        public bool IsOn
        {
            get => isOn;
            set
            {
                if (Control != null)
                {
                    if (value)
                    {
                        Control.SelectTab(this);
                    }
                    else if (Control.GetCurrentSelectTab() == this)
                    {
                        Control.UnselectTab();
                    }
                    else
                    {
                        SetState(false);
                    }
                }
                else
                {
                    SetState(value);
                }
            }
        }

        /// <summary>
        /// Selects this title in its control, or switches it on when it has none.
        /// </summary>
        public void SelectTab()
        {
            IsOn = true;
        }

        /// <summary>
        /// Sets the state and shows or hides the page; events fire only on a change.
        /// </summary>
        internal void SetState(bool value)
        {
            if (isOn == value)
            {
                return;
            }
            isOn = value;
            if (page)
            {
                page.SetOpen(value);
            }
            events.Notify(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (Control != null)
            {
                Control.SelectTab(this);
            }
            else
            {
                SetState(!isOn);
            }
        }
    }
}
