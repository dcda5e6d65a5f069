/*
 * Contracts for drag-and-drop UI. An element carries click and drag callbacks, a child lookup and
 * selection state. A slot checks a list of putable contents and then receives one item, while a
 * container checks one item and then adds a list. Both return a bool with a message from their
 * check and expose a flag for showing a broadcast when the put is refused.
 */
#nullable enable
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// 通用UI元素
    /// </summary>
    public interface ICommonUIElement : IPutableComponent
    {
        TableElementCall OnClickCall { get; set; }
        TableElementCall OnBeginDragCall { get; set; }
        TableElementCall OnEndDragCall { get; set; }
        TableElementCall OnDragCall { get; set; }
        Func<List<ICommonUIElement>> getSubElement { get; set; }
        bool Selectable { get; }
        void SetSelectable(bool value);
        void OnSelect();
        void OnDeSelect();
    }

    public interface ICommonUIElementSlot
    {
        bool ShowBroadcastWhenCanNotPut { get; }
        (bool, string) GetPutable(IReadOnlyList<IPutableComponent> contents);
        void PutData(IPutableComponent contents);
    }

    public interface ICommonUIElementContainer
    {
        bool ShowBroadcastWhenCanNotPut { get; }
        (bool, string) GetPutable(IPutableComponent contents);
        void AddElements(IList<IPutableComponent> contents);

    }

    /// <summary>
    /// Callback signature shared by all four element callbacks; it receives the pointer event data
    /// and the element.
    /// </summary>
    public delegate void TableElementCall(PointerEventData eventData, ICommonUIElement element);
}
