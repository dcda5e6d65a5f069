/*
 * Gives UI elements pointer callbacks, data-based equality and a selectable flag. Click callbacks
 * come in through IPointerClickHandler. Drag callbacks need a PointerDragProxy component, which is
 * added to the object the first time any drag call is assigned. Each virtual handler passes the
 * event and this element to whichever call has been assigned.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zennerix.CommonUI
{
    public abstract class CommoUI : SerializedMonoBehaviour
    {
    }
    public abstract class CommonUIElement : CommoUI, ICommonUIElement, IPutableComponent, IPointerClickHandler
    {
        private TableElementCall onClickCall;

        public TableElementCall OnClickCall
        {
            get
            {
                return onClickCall;
            }
            set
            {
                onClickCall = value;

            }
        }
        private TableElementCall onBeginDragCall;

        public TableElementCall OnBeginDragCall
        {
            get
            {
                return onBeginDragCall;
            }
            set
            {
                // Assigning any drag call makes sure the drag proxy exists. Begin, end and drag
                // share one proxy.
                onBeginDragCall = value;
                InitDrag();
            }
        }

        private TableElementCall onEndDragCall;

        public TableElementCall OnEndDragCall
        {
            get
            {
                return onEndDragCall;
            }
            set
            {
                onEndDragCall = value;
                InitDrag();
            }
        }
        private TableElementCall onDragCall;

        public TableElementCall OnDragCall
        {
            get
            {
                return onDragCall;
            }
            set
            {
                onDragCall = value;
                InitDrag();
            }
        }

        ProjectSchoolNs.UINs.PointerClickProxy pointerClickProxy;

        ProjectSchoolNs.UINs.PointerDragProxy pointerDragProxy;
        /// <summary>
        /// The early return keeps a second assignment from adding a second proxy. The proxy always
        /// forwards to the virtual handlers, which do nothing while their call is unset.
        /// </summary>
        public void InitDrag()
        {
            if (pointerDragProxy)
            {
                return;
            }
            pointerDragProxy = gameObject.AddComponent<ProjectSchoolNs.UINs.PointerDragProxy>();
            pointerDragProxy.OnBeginDrag = OnBeginDrag;
            pointerDragProxy.OnEndDrag = OnEndDrag;
            pointerDragProxy.OnDrag = OnDrag;
        }

        public abstract GameObject GetUIPanel();

        public Func<List<ICommonUIElement>> getSubElement { get; set; }
        public abstract object GetDataObject();

        public bool Selectable { get; set; }

        /// <summary>
        /// Use this instead of the Selectable setter when subclasses must react, because only this
        /// method calls OnSelectableChanged.
        /// </summary>
        public virtual void SetSelectable(bool value)
        {
            Selectable = value;
            OnSelectableChanged();
        }

        /// <summary>
        /// Two elements count as equal when they are the same instance or when both refer to the same data
        /// object by reference.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(obj, this))
            {
                return true;
            }
            if (obj is IPutableComponent ic)
            {
                if (ic.GetDataObject() == GetDataObject())
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// The hash uses the data object's identity, which matches Equals comparing data by
        /// reference. Elements that share a data object therefore share a hash, and elements with
        /// no data all hash to the constant.
        /// </summary>
        public override int GetHashCode()
        {
            var data = GetDataObject();
            return 624022166 + (data == null ? 0 : RuntimeHelpers.GetHashCode(data));
        }
        public virtual void OnSelect()
        {
        }
        public virtual void OnDeSelect()
        {
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClickCall?.Invoke(eventData, this);
        }

        /// <summary>
        /// Reached only through the drag proxy, so no drag event arrives until a drag call has been
        /// assigned.
        /// </summary>
        protected virtual void OnBeginDrag(PointerEventData eventData)
        {
            OnBeginDragCall?.Invoke(eventData, this);
        }

        protected virtual void OnEndDrag(PointerEventData eventData)
        {
            OnEndDragCall?.Invoke(eventData, this);
        }

        protected virtual void OnDrag(PointerEventData eventData)
        {
            OnDragCall?.Invoke(eventData, this);
        }

        public virtual void OnSelectableChanged()
        {
        }
    }
}
