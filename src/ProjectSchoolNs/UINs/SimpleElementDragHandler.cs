/*
 * Lets a UI element be dragged with the left mouse button by creating a drag copy and handing it
 * to the shared CommonUIDragHander. The element's IDragableUI component decides whether dragging
 * is allowed and builds the copy. This handler keeps the copy in a one-item list and passes that
 * same list to the shared handler on begin, on every drag step and on end. Drag and drop sounds
 * are played through the audio manager.
 */
using System.Collections.Generic;
using FrameworkNs;
using JetBrains.Annotations;
using Zennerix.CommonUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    public class SimpleElementDragHandler:MonoBehaviour,IBeginDragHandler, IEndDragHandler,IDragHandler
    {
        /// <summary>
        /// A single-entry list that is cleared at the start of each drag.
        /// </summary>
        private List<IPutableComponent> datas=new List<IPutableComponent>();
        
        [SerializeField,FMODUnity.EventRef] private string dragEvent = "event:/UI/Panels/Drag";
        [SerializeField,FMODUnity.EventRef] private string dropEvent = "event:/UI/Panels/Drop";

        /// <summary>
        /// Looked up once in Awake on the same GameObject; the begin handler uses it without a null
        /// check, so a component implementing IDragableUI must be present.
        /// </summary>
        private IDragableUI dragableUI;
        private void Awake()
        {
            dragableUI = this.GetComponent<IDragableUI>();

        }

        /// <summary>
        /// Set only when a drag actually starts, so later drag and end events are forwarded only
        /// for drags this handler began.
        /// </summary>
        private bool isDraging;
        void IBeginDragHandler.OnBeginDrag (PointerEventData eventData)
        {
            // Buttons other than the left one are ignored in all three handlers.
            if(eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if(!dragableUI.CanDrag)
            {
                return;
            }
            // 移动自身时可不创建新的对象，否则创建新的对象
            isDraging = true;
          
            datas.Clear();
            var nUI = dragableUI.CreateDragUI();
            // The created drag UI has to be a Behaviour, or the cast below fails.
            datas.Add(nUI);
            
            GameObject parent = null;
            {
                // The copy's current parent is passed along, or null when the copy has no parent.
                if ((nUI as Behaviour).transform.parent != null)
                {
                    parent = (nUI as Behaviour).transform.parent.gameObject;
                }
            }

            SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageBegin(this, datas, eventData,parent);
            FrameworkNs.Singleton<AudioNs.AudioManager>.Instance.PlayOneShot(dragEvent);
        }
        
        void OnDisable()
        {
            // If the element is disabled mid-drag, the shared handler is told the drag ended, with
            // false in place of the event data.
            if(isDraging)
            {
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageEnd(this, datas, false);
            }
        }

        void IDragHandler.OnDrag (PointerEventData eventData)
        {
            if(eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if(isDraging)
            {
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDragging(this, datas, eventData);
            }
        }

        void IEndDragHandler.OnEndDrag (PointerEventData eventData)
        {
            if(eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // 执行放置功能，执行成功后隐藏被拖拽的UI(要不然当获取不到放置事件时UI会一直在拖拽状态)
            // 若不执行放置功能，直接隐藏拖拽UI
            if (isDraging)
            {
                SingletonMonoBehaviour<CommonUIDragHander>.Instance.OnDrageEnd(this, datas, eventData);
            }

            // Cleared after any left-button end, so the next drag starts fresh.
            isDraging = false;
            FrameworkNs.Singleton<AudioNs.AudioManager>.Instance.PlayOneShot(dropEvent);
        }
    }
}
