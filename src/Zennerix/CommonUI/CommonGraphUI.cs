/*
 * Builds a node-and-line graph UI from I_CommonGraphElement data. ShowGraph rebuilds from
 * RootElement: CreateNode makes one block per element, recursing into children and placing each
 * under its parent block's ChildRoot. Layout is then forced and lines are drawn by a
 * UICustomLineDrawer. nodeUIDict, which maps each element to its block, is the shared state that
 * creation, lookup, removal and line drawing all read. Subclasses create and destroy blocks and
 * may supply a custom line drawing action.
 */
using FrameworkNs;
using FrameworkNs.PoolNs;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// 通用的带线条的节点做的图结构UI
    /// </summary>
    public abstract class CommonGraphUI : MonoBehaviour
    {
        /// <summary>
        /// Each element maps to at most one block, so an element reached again through another
        /// parent reuses its block instead of getting a second one.
        /// </summary>
        [NonSerialized]
        protected readonly Dictionary<I_CommonGraphElement, CommonGraphBlock> nodeUIDict = new Dictionary<I_CommonGraphElement, CommonGraphBlock>();
        public RectTransform GraphRoot;
        protected I_CommonGraphElement RootElement;

        public UICustomLineDrawer lineDrawer;


        private CommonGraphBlock RootUIBlock;

        protected abstract CommonGraphBlock CreateNodeBlockUI(I_CommonGraphElement element);
        protected abstract void DestroyNodeBlockUI(CommonGraphBlock block);
        protected virtual Action<VertexHelper, UICustomLineDrawer.Link> GetDrawLineAction()
        {
            return null;
        }

        public bool TryGetGraphBlock(I_CommonGraphElement element, out CommonGraphBlock block)
        {
            return nodeUIDict.TryGetValue(element, out block);
        }

        public bool RemoveGraphBlock(I_CommonGraphElement element)
        {
            return nodeUIDict.Remove(element); ;
        }

        public virtual void ShowGraph()
        {
            // DestoryElement removes only the root's own entry from nodeUIDict before destroying
            // it.
            if (RootUIBlock)
            {
                DestoryElement(RootUIBlock);
            }
            RootUIBlock = CreateNode(RootElement, GraphRoot, true);

            RootUIBlock.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            RootUIBlock.GetComponent<RectTransform>().anchorMin = Vector2.zero;
            RootUIBlock.GetComponent<RectTransform>().anchorMax = Vector2.one;
            RootUIBlock.GetComponent<RectTransform>().pivot = Vector2.one * 0.5f;
            RootUIBlock.transform.localScale = Vector3.one;

            LayoutRebuilder.MarkLayoutForRebuild(GraphRoot);



            lineDrawer.OnDrawLine = GetDrawLineAction();
            lineDrawer.transform.SetAsFirstSibling();

            // Forces a canvas update, then toggles each LayoutGroup off and on so it lays out its
            // new children again before lines are measured.
            Canvas.ForceUpdateCanvases();

            foreach (LayoutGroup layoutGroup in GraphRoot.GetComponentsInChildren<LayoutGroup>())
            {
                layoutGroup.enabled = false;
                layoutGroup.enabled = true;
            }

            // Draws lines once more after 0.2 seconds of scaled time, once layout has settled.
            Singleton<TimerManager>.Instance.AddDelayCall(0.2f, TimeMode.Scale, RefreshLine);
        }

        public bool AutoUpdateLine = true;
        private void Update()
        {
            if (AutoUpdateLine)
            {
                RefreshLine();
            }
        }

        protected virtual void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled)
                return;

            RefreshLine();
        }

        public void RefreshLine()
        {
            lineDrawer.Clear();
            // With zero or one block there is no pair of blocks to connect.
            if (nodeUIDict.Count <= 1)
                return;


            using (CollectionPool.GetCollectionScope(out List<I_CommonGraphElement> elementList))
            {
                // For each element whose HideLine is false, one link per graph parent runs from
                // this block's inDock to the parent's outDock. Example: a node with two shown
                // parents adds two links. A parent with no block leaves EndPort unset, but the
                // link is still added.
                foreach (var item in nodeUIDict)
                {
                    if (!item.Key.HideLine)
                    {
                        elementList.Clear();
                        item.Key.GetGraphParent(elementList);
                        if (elementList.Count > 0)
                        {
                            foreach (var element in elementList)
                            {
                                UICustomLineDrawer.Link link = new UICustomLineDrawer.Link();
                                link.Fromelement = item.Key;
                                link.StartPort = item.Value.inDock;
                                if (nodeUIDict.ContainsKey(element))
                                {
                                    link.EndPort = nodeUIDict[element].outDock;
                                }
                                lineDrawer.AddLine(link);
                            }
                        }
                    }
                }
            }


        }

        public virtual CommonGraphBlock CreateNode(I_CommonGraphElement element, RectTransform parent, bool GenChild)
        {
            // An existing block is reused; otherwise the subclass creates one, which is parented,
            // has its scale reset to 1, is given its element and is recorded.
            if (!nodeUIDict.TryGetValue(element, out CommonGraphBlock block))
            {
                GameObject g = CreateNodeBlockUI(element).gameObject;
                LayoutRebuilder.MarkLayoutForRebuild(g.GetComponent<RectTransform>());
                g.transform.SetParent(parent);
                g.transform.localScale = Vector3.one;


                block = g.GetComponent<CommonGraphBlock>();

                block.SetData(element);

                // The element is recorded before its children are visited, so a child that leads
                // back to it finds the entry and is not built again.
                nodeUIDict[element] = block;
            }
            if (GenChild)
            {
                using (CollectionPool.GetCollectionScope(out List<I_CommonGraphElement> childList))
                {
                    childList.Clear();
                    element.GetGraphChild(childList);
                    foreach (I_CommonGraphElement item in childList)
                    {
                        // A child that already has a block is moved under this block's ChildRoot,
                        // so with several parents the last one visited keeps it.
                        if (!nodeUIDict.ContainsKey(item))
                        {
                            CreateNode(item, block.ChildRoot, true);
                        }
                        else
                        {
                            nodeUIDict[item].transform.SetParent(block.ChildRoot);
                        }
                    }
                }
            }

            return block;
        }

        public void DestoryElement(CommonGraphBlock block)
        {
            // Removes the mapping before the subclass destroys the block, using the element the
            // block was given in SetData.
            nodeUIDict.Remove(block.Element);
            DestroyNodeBlockUI(block);
        }

    }

    /// <summary>
    /// 通用的带线条的节点做的图结构UI的基类
    /// </summary>
    public abstract class CommonGraphBlock : CommonUIElement
    {
        private RectTransform rectTransform;

        public RectTransform RectTransform
        {
            get
            {
                if (rectTransform == null)
                {
                    rectTransform = transform as RectTransform;
                }
                return rectTransform;
            }
        }

        public RectTransform ChildRoot;

        [NonSerialized]
        public I_CommonGraphElement Element;

        /// <summary>
        /// Not serialized, so inDock and outDock must be set at runtime; they are the points
        /// RefreshLine links between.
        /// </summary>
        [NonSerialized]
        public RectTransform inDock;

        [NonSerialized]
        public RectTransform outDock;

        public RectTransform NodeRoot;

        /// <summary>
        /// Overrides should keep setting Element, since DestoryElement uses it to find the
        /// dictionary entry.
        /// </summary>
        public virtual void SetData(I_CommonGraphElement element)
        {
            Element = element;
        }
    }
}
