/*
 * Moves dragged UI elements under a shared agent root on top of the UI and decides where they
 * land. A drag runs OnDrageBegin, then OnDragging on each pointer move, then one of the OnDrageEnd
 * overloads. isDraging guards the later calls, and dragElemengAgentRoot holds the root between
 * them. On a pointer drop, the object under the pointer is searched for a slot and for a
 * container, and each is checked with GetPutable before it receives items. The three
 * OnDragElementCall events let other code observe each stage.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// UI拖拽
    /// </summary>
    public class CommonUIDragHander : SingletonMonoBehaviour<CommonUIDragHander>
    {
        /// <summary>
        /// Callbacks receive the component that started the drag and the dragged items.
        /// </summary>
        public delegate void OnDragElementCall(Component ParentPanel,IReadOnlyList<IPutableComponent> element);

        public OnDragElementCall onBeginDragElement;
        
        public OnDragElementCall onDragElement;
        
        public OnDragElementCall onEndDragElement;

        
        public bool isDraging { get; private set; }

        /// <summary>
        /// Stored by OnDrageBegin so that OnDragging can move it and the end calls can destroy it.
        /// </summary>
        public GameObject dragElemengAgentRoot;
        
        
        /// <summary>
        /// 开始拖拽元素
        /// </summary>
        /// <param name="element"></param>
        /// <param name="eventData"></param>
        /// <param name="keepTransform">是否保持世界坐标</param>
        public void OnDrageBegin(Component ParentPanel, IReadOnlyList<IPutableComponent> element, 
            PointerEventData eventData, GameObject DragElemengAgentRoot=null, bool keepTransform=false)
        {
            isDraging = true;
            // Without a supplied root, one is built at the pointer: top-left pivot, 500 by 1000, a
            // grid of 100-unit cells with spacing 8, half transparent. blocksRaycasts false lets
            // the pointer raycast hit what lies beneath, which OnDrageEnd uses to find the drop
            // target.
            if (DragElemengAgentRoot == null)
            {
                DragElemengAgentRoot = new GameObject();
                DragElemengAgentRoot.transform.position = eventData.position;
                RectTransform rectTransform = DragElemengAgentRoot.AddComponent<RectTransform>();
                rectTransform.pivot = new Vector2(0, 1f);
                rectTransform.SetSizeDeltaX(500);
                rectTransform.SetSizeDeltaY(1000);
                var layout = DragElemengAgentRoot.AddComponent<GridLayoutGroup>();
                layout.cellSize = new Vector2(100, 100);
                layout.spacing = new Vector2(8f, 8f);

                var canvasGroup = DragElemengAgentRoot.AddComponent<CanvasGroup>();
                canvasGroup.blocksRaycasts = false;
                canvasGroup.alpha = 0.5f; 
            }

            dragElemengAgentRoot = DragElemengAgentRoot;

            // Placed under UI_Main's TopGroup as the last child, so it draws above that group's
            // other children.
            DragElemengAgentRoot.transform.SetParent(UI_Main.Instance.TopGroup, keepTransform);
            DragElemengAgentRoot.transform.SetAsLastSibling();

            // Each item's panel becomes a child of the root, so moving the root moves all of them.
            foreach (var com in element)
            {
                com.GetUIPanel().transform.SetParent(DragElemengAgentRoot.transform, keepTransform);
            }
            onBeginDragElement?.Invoke(ParentPanel, element);
        }

        
        /// <summary>
        /// 拖拽元素
        /// </summary>
        /// <param name="element"></param>
        /// <param name="eventData"></param>
        public void OnDragging(Component ParentPanel, IReadOnlyList<IPutableComponent> element, PointerEventData eventData)
        {
            if (isDraging)
            {
                // The root follows the pointer; only the first item gets its own OnDragging call.
                dragElemengAgentRoot.transform.position = eventData.position;
                onDragElement?.Invoke(ParentPanel, element);

                element?.FirstOrDefault()?.OnDragging(eventData);
                
            }
        }

        /// <summary>
        /// 结束拖拽元素
        /// </summary>
        /// <param name="element"></param>
        /// <param name="eventData"></param>
        /// <param name="keepAgent">是否保持拖拽代理根元素</param>
        public void OnDrageEnd(Component ParentPanel, IReadOnlyList<IPutableComponent> element,  PointerEventData eventData, bool keepAgent=false)
        {
            if (isDraging)
            {
                try
                {
                    // A drop where the raycast hits nothing skips target handling, leaving only
                    // the cleanup below.
                    if (eventData.pointerCurrentRaycast.gameObject != null)
                    {
                        // The slot is looked for on the hit object first, then on its parents.
                        var dragable = eventData.pointerCurrentRaycast.gameObject.GetComponent<ICommonUIElementSlot>();
                        if (dragable == null)
                        {
                            dragable = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<ICommonUIElementSlot>();
                        }

                        if (dragable != null)
                        {
                        
                            // The whole list is checked, but only the first item is put into the
                            // slot.
                            var canGet = dragable.GetPutable(element);
                            if (canGet.Item1)
                            {
                                dragable.PutData(element[0]);
                            }
                            else
                            {
                                if(dragable.ShowBroadcastWhenCanNotPut)
                                    Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.ShowTips(canGet.Item2);
                            }
                        }

                        
                        // Independently of any slot, the nearest container among the hit object
                        // and its parents is checked item by item. Accepted items go in one
                        // AddElements call, and refused ones show a tip if the container asks for
                        // it.
                        var bag = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<ICommonUIElementContainer>();
                        if (bag != null)
                        {
                            using (var v = CollectionPool.GetCollectionScope<List<IPutableComponent>>())
                            {
                                var items = element.ToArray();
                                foreach (var item in items)
                                {
                                    var canGetBag = bag.GetPutable(item);
                                    if (canGetBag.Item1)
                                    {
                                        v.Collection.Add(item);
                                    }
                                    else
                                    {
                                        if(bag.ShowBroadcastWhenCanNotPut)
                                            Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.ShowTips(canGetBag.Item2);
                                    }
                                }

                                if (v.HasItem)
                                {
                                    bag.AddElements(v.Collection);
                                }
                            }
                        }
                       
                        
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // keepAgent true leaves the root in place for the caller.
            if (!keepAgent && dragElemengAgentRoot != null)
            {
                Destroy(dragElemengAgentRoot);
            }
            isDraging = false;
            onEndDragElement?.Invoke(ParentPanel, element);
        }

        /// <summary>
        /// 因为被放入其他代理而结束
        /// </summary>
        /// <param name="element"></param>
        /// <param name="keepAgent">是否保持拖拽代理根元素</param>
        public void OnDrageEnd(Component ParentPanel, IReadOnlyList<IPutableComponent> element, bool keepAgent=false)
        {
            // Ends a drag without resolving a drop. Unlike the pointer overload, which runs its
            // cleanup regardless, this does nothing when no drag is active.
            if (!isDraging)
                return;
            if (!keepAgent && dragElemengAgentRoot != null)
            {
                Destroy(dragElemengAgentRoot);
            }
            isDraging = false;
            if (onEndDragElement != null)
            {
                onEndDragElement?.Invoke(ParentPanel, element);
            }
            
            Singleton<ProjectSchoolNs.UINs.UIManager>.Instance.RequestRefreshTips();
        }
    }
}
