/*
 * Forwards drag events from this object to another object, so that something underneath it, or an
 * assigned target, is dragged instead. When a target is set in the inspector, every begin, drag
 * and end event is passed to it. When none is set, OnBeginDrag raycasts under the pointer and
 * walks the hits that come after this object. It takes the first hit that handles begin-drag as a
 * temporary target, and OnEndDrag clears that target so the next drag searches again.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class DragEventTransfer : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// A raycast buffer that is reused across drags.
        /// </summary>
        private List<RaycastResult> results = new List<RaycastResult>();

        // 被拖拽的组件
        [SerializeField] private GameObject target;
        /// <summary>
        /// True when the current target came from the raycast search and must be cleared at drag
        /// end; false for an inspector-assigned target, which is kept.
        /// </summary>
        private bool isAutoFetch;

        void IBeginDragHandler.OnBeginDrag(PointerEventData eventData)
        {
            // 自动获取（此处存在原本的上下问题，获取到的是下方的物体）
            if (target == null)
            {
                isAutoFetch = true;
                EventSystem.current.RaycastAll(eventData, results);
                GameObject current = gameObject;
                bool haveCheck = false;

                // Hits are ordered front to back, so every hit before this object's own hit is
                // skipped and only objects behind it are tried; for example, hits [A, self, B, C]
                // try B and then C.
                for (int i = 0; i < results.Count; i++)
                {
                    if (current == results[i].gameObject)
                    {
                        haveCheck = true;
                        continue;
                    }

                    if (!haveCheck) continue;
                    // Execute both delivers OnBeginDrag and reports whether a handler took it, so
                    // the chosen target has already received begin-drag and is not called again.
                    if (ExecuteEvents.Execute<IBeginDragHandler>(results[i].gameObject, eventData,
                            ExecuteEvents.beginDragHandler))
                    {
                        target = results[i].gameObject;
                        return;
                    }
                }

                // 保底执行（设计时只有第一个物体获取事件就停止，所以无论怎样都不会执行到保底功能）
                if (!haveCheck && results.Count > 0)
                {
                    for (int i = 0; i < results.Count; i++)
                    {
                        if (ExecuteEvents.Execute<IBeginDragHandler>(results[i].gameObject, eventData,
                                ExecuteEvents.beginDragHandler))
                        {
                            target = results[i].gameObject;
                            return;
                        }
                    }
                }

                // If nothing handled the event, target stays null and the later drag and end calls
                // do nothing.
                return;
            }

            // 手动分配
            {
                isAutoFetch = false;
                if (!target) return;
                ExecuteEvents.Execute<IBeginDragHandler>(target, eventData,
                    ExecuteEvents.beginDragHandler);
            }
        }

        void IDragHandler.OnDrag(PointerEventData eventData)
        {
            if (!target) return;
            ExecuteEvents.Execute<IDragHandler>(target, eventData,
                ExecuteEvents.dragHandler);
        }

        void IEndDragHandler.OnEndDrag(PointerEventData eventData)
        {
            if (!target) return;
            ExecuteEvents.Execute<IEndDragHandler>(target, eventData,
                ExecuteEvents.endDragHandler);

            if (isAutoFetch)
            {
                target = null;
            }
        }
    }
}
