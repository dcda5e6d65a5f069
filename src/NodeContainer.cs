using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;

#if UNITY_EDITOR
using UnityEditor;

#endif

using System.Collections.Generic;

using Zennerix;
using Zennerix.CommonUI;
using Zennerix.OrganizationSystem;

using Helpers2;

using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;

using FrameworkNs.UtilitiesNs;

public class NodeContainer : CommonGraphBlock, IPointerEnterHandler, IPointerExitHandler, ISerializationCallbackReceiver
{
    public OrganizationNodeUIBase currentNode { get; private set; }
    //这个container绑定的节点
    public bool canDrag;
    //是否可以被拖拽
    private bool isDragging;
    //是否被拖拽中
    public UI_SubNodeContainer[] subNodeContainer;
    //子节点容器
    public CanvasGroup canvasGroup;
    //独立的画布组
    private bool isRoot;
    //是否是根节点，根节点无法移动

    private static GameObject root;
    //节点容器的父元素，拖拽节点时会变成这个的子节点

    private Transform originalParent;
    //节点原来的父节点
    private int originalSiblingIndex;
    //原先的位置

    private NodeContainer tempParentContainer;
    //当前需要放置到的父节点，可以是原先容器也可以是类型是ChargeChildren的容器

    [NonSerialized]
    public NodeContainer targetPlaceholder;
    //目标占位符
    [NonSerialized]
    public NodeContainer originPlaceholder;
    //原先占位符

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize() { }

    public void SetFoldState(bool fold)
    {
        var org = this.currentNode.organization;
        org.HideLine = fold;
        foreach (var child in org.childs)
        {
            if (UI_OrganizationGraph.instance.TryGetNodeContainer(child, out var container))
            {
                container.SetFoldState(fold || org.Folded);
            }
        }
    }

    #region 处理当前类的功能函数

    public override object GetDataObject()
    {
        return currentNode;
    }

    public override GameObject GetUIPanel()
    {
        return gameObject;
    }

    public void SetNode(OrganizationNodeUIBase node)
    {
        //设置是否是Root
        isRoot = Module<OrganizationModule>.Instance.IsRoot(node.organization);
        //管理了当前节点的子容器对象
        foreach (var container in subNodeContainer)
        {
            container.SetData(node);
        }

        this.currentNode = node;
        node.transform.SetParent(NodeRoot, false);
        node.transform.SetAsLastSibling();

        inDock = node.inPort;
        outDock = node.outPort;

        if (canDrag)
        {
            currentNode.OnBeginDragCall = OnElementBeginDrag;
            currentNode.OnDragCall = OnElementDrag;
            currentNode.OnEndDragCall = OnElementEndDrag;
        }
        var canHaveChild = node.organization.CanHaveChild();
        if (canHaveChild)
        {
            //隐藏子容器
            foreach (var subnode in subNodeContainer)
            {
                subnode.gameObject.SetActive(false);
            }
        }
        else
        {
            foreach (var subnode in subNodeContainer)
            {
                subnode.gameObject.DestroySelf();
            }
            subNodeContainer = Array.Empty<UI_SubNodeContainer>();
        }

        if (TryGetComponent(out Image imgCom))
        {
            imgCom.raycastTarget = canHaveChild;
        }
    }

    private void HideContainer(Component parentpanel, IReadOnlyList<IPutableComponent> element)
    {
        if (currentNode == null)
        {
            return;
        }

        var canvasGroup = currentNode.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.blocksRaycasts = true;
        }
        foreach (var container in subNodeContainer)
        {
            container.gameObject.SetActive(false);
        }
    }

    private void ShowContainer(Component parentpanel, IReadOnlyList<IPutableComponent> element)
    {
        if (currentNode == null)
        {
            return;
        }

        var canvasGroup = currentNode.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = currentNode.gameObject.AddComponent<CanvasGroup>();
        }
        canvasGroup.blocksRaycasts = false;
        foreach (var container in subNodeContainer)
        {
            container.gameObject.SetActive(true);
        }
    }

    private void OnEnable()
    {
        if (canDrag)
        {
            if (currentNode)
            {
                currentNode.OnBeginDragCall = OnElementBeginDrag;
                currentNode.OnDragCall = OnElementDrag;
                currentNode.OnEndDragCall = OnElementEndDrag;
            }
            CommonUIDragHander.Instance.onBeginDragElement += ShowContainer;
            CommonUIDragHander.Instance.onEndDragElement += HideContainer;
        }
    }

    private void OnDisable()
    {
        if (canDrag)
        {
            if (currentNode)
            {
                currentNode.OnBeginDragCall = null;
                currentNode.OnDragCall = null;
                currentNode.OnEndDragCall = null;
            }
            CommonUIDragHander.Instance.onBeginDragElement -= ShowContainer;
            CommonUIDragHander.Instance.onEndDragElement -= HideContainer;
            HideContainer(null, null);
        }

    }

    public void Dispose()
    {
        UI_OrganizationGraph.instance.lineDrawer.onClear -= AddPlaceholderLine;

        if (CommonUIDragHander.Instance)
        {
            CommonUIDragHander.Instance.onBeginDragElement -= ShowContainer;
            CommonUIDragHander.Instance.onEndDragElement -= HideContainer;
        }
    }

    private void OnDestroy()
    {
        Dispose();
    }

    #endregion

    //当移动后的新索引
    public int newIndex { get; private set; }

    #region 拖拽流程

    public void OnElementBeginDrag(PointerEventData eventData, ICommonUIElement element)
    {
        if (isRoot)
        {
            return;
        }

        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        Element.HideLine = true;

        originalParent = transform.parent;
        originalSiblingIndex = transform.GetSiblingIndex();

        if (canDrag)
        {
            //创建新的原占位符
            if (originPlaceholder)
            {
                originPlaceholder.gameObject.DestroySelf();
            }
            if (targetPlaceholder)
            {
                targetPlaceholder.gameObject.DestroySelf();
            }
            originPlaceholder = Instantiate(this, originalParent);

            var node = originPlaceholder.NodeRoot.GetComponentInChildren<OrganizationNodeUIBase>();
            if (node && currentNode)
            {
                originPlaceholder.currentNode = node;
                node.organization = currentNode.organization;
                if (node.TryGetComponent<OrganizationNodeFE>(out var fe))
                {
                    fe.OrganizationNodeUI = node;
                    fe.FC = currentNode.TryGetComponent<OrganizationNodeFE>(out var sourceFE) ? sourceFE.FC : null;
                    fe.IsClone = true;
                }
            }

            originPlaceholder.transform.SetSiblingIndex(originalSiblingIndex);
            originPlaceholder.canvasGroup.alpha = 0.25f;
            originPlaceholder.canvasGroup.interactable = false;
            originPlaceholder.canvasGroup.blocksRaycasts = false;

            //创建新的占位符
            targetPlaceholder = ObjectTable.GetUIDataInstanceComponment<NodeContainer>("NodeContainer_placeholder", UILayer.MiddleUI, originalParent);
            targetPlaceholder.transform.SetSiblingIndex(originalSiblingIndex);
            isDragging = true;

            if (root == null)
            {
                root = ObjectTable.GetUIDataInstance("GraphDragAgent", UILayer.MiddleUI);
            }
            root.SetActive(true);

            root.transform.position = eventData.position;

            CommonUIDragHander.Instance.OnDrageBegin(this, new List<CommonUIElement> { this }, eventData, root, true);

            tempParentContainer = null;

            //添加占位符线
            UI_OrganizationGraph.instance.lineDrawer.onClear += AddPlaceholderLine;
            UI_OrganizationGraph.instance.RefreshLine();
        }
    }

    public void OnElementDrag(PointerEventData eventData, ICommonUIElement element)
    {
        if (isRoot)
        {
            return;
        }
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }
        if (!isDragging)
        {
            return;
        }

        CommonUIDragHander.Instance.OnDragging(this, new List<CommonUIElement> { this }, eventData);

        var refresh = false;

        var lastSibling = targetPlaceholder.transform.GetSiblingIndex();
        //判断当前是否为拖拽目标位置
        var isTargetPosition = false;

        if (targetPlaceholder && TryGetContainer(eventData, out var parentSubContainer, out tempParentContainer))
        {
            refresh |= targetPlaceholder.transform.parent != tempParentContainer.ChildRoot;
            targetPlaceholder.transform.SetParent(tempParentContainer.ChildRoot, false);
            var placed = false;
            //节点拖拽到父对象的管理对象
            if (parentSubContainer == tempParentContainer.subNodeContainer.TryGet(2))
            {
                //已管理对象
                var beforeEndPoint = tempParentContainer.ChildRoot.InverseTransformPoint(eventData.position);
                //子容器中所有节点
                foreach (var subOrg in parentSubContainer.organization.childs)
                {
                    if (UI_OrganizationGraph.instance.TryGetNodeContainer(subOrg, out var subContainer))
                    {
                        if (subContainer == this)
                        {
                            continue;
                        }

                        var pos = tempParentContainer.ChildRoot.InverseTransformPoint(subContainer.RectTransform.GetWorldRect().center);
                        if (pos.x > beforeEndPoint.x)
                        {
                            var siblingIndex = subContainer.transform.GetSiblingIndex();
                            if (targetPlaceholder.transform.GetSiblingIndex() != siblingIndex - 1)
                            {
                                targetPlaceholder.transform.SetSiblingIndex(siblingIndex);
                                //这样当前指定的非犬顺序会错乱，需要处理一下
                                newIndex = parentSubContainer.organization.childs.IndexOf(subOrg);
                                if (currentNode.organization.parent == parentSubContainer.organization &&
                                    parentSubContainer.organization.childs.IndexOf(currentNode.organization) < newIndex)
                                {
                                    newIndex--;
                                }
                            }
                            placed = true;
                            break;
                        }
                    }
                }
            }
            if (!placed)
            {
                //当前放到最后排序
                targetPlaceholder.transform.SetAsLastSibling();
                //当前指定的序号
                newIndex = parentSubContainer.organization.childs.Count;
            }
        }
        else
        {
            //目标位置为null
            isTargetPosition = true;
        }

        isTargetPosition |= targetPlaceholder.transform.parent == originalParent && Mathf.Abs(targetPlaceholder.transform.GetSiblingIndex() - originPlaceholder.transform.GetSiblingIndex()) <= 1;
        targetPlaceholder.gameObject.SetActive(isTargetPosition == false);

        refresh |= lastSibling != targetPlaceholder.transform.GetSiblingIndex();
        //刷新连线
        if (refresh)
        {
            UI_OrganizationGraph.instance.RefreshLine();
        }
    }

    private bool TryGetContainer(PointerEventData eventData, out UI_SubNodeContainer parentSubContainer, out NodeContainer tempParentContainer)
    {
        parentSubContainer = null;
        tempParentContainer = null;

        var hitObject = eventData.pointerCurrentRaycast.gameObject;

        //如果没有碰撞到对象
        if (!hitObject)
        {
            return false;
        }
        //如果碰撞对象是一个子容器
        if (hitObject.TryGetComponent(out parentSubContainer))
        {
            if (!parentSubContainer.organization)
            {
                return false;
            }
            //检查并获取到对应的节点容器
            if (!UI_OrganizationGraph.instance.TryGetNodeContainer(parentSubContainer.organization, out tempParentContainer))
            {
                return false;
            }
        }
        else if (hitObject.TryGetComponent<OrganizationNodeFE>(out var fe))
        {
            //如果碰撞元素是组织节点fe
            if (!fe.Parent)
            {
                return false;
            }

            if (!UI_OrganizationGraph.instance.TryGetNodeContainer(fe.Parent, out tempParentContainer))
            {
                return false;
            }
            //父节点的第二个管理元素
            parentSubContainer = tempParentContainer.subNodeContainer.GetValueSafe(2);
        }
        else
        {
            return false;
        }
        return true;
    }

    public void OnElementEndDrag(PointerEventData eventData, ICommonUIElement element)
    {
        if (isRoot) return;
        if (eventData.button != PointerEventData.InputButton.Left)
        {
            return;
        }

        if (originPlaceholder)
        {
            DestroyImmediate(originPlaceholder.gameObject);
        }
        if (targetPlaceholder)
        {
            DestroyImmediate(targetPlaceholder.gameObject);
        }

        Element.HideLine = false;
        if (isDragging)
        {
            CommonUIDragHander.Instance.OnDrageEnd(this, new List<CommonUIElement> { this }, eventData, true);
        }

        if (UI_OrganizationGraph.instance.TryGetNodeContainer(currentNode.organization.Parent, out var container) && transform.parent != container.ChildRoot)
        {
            transform.SetParent(originalParent, false);
            transform.SetSiblingIndex(originalSiblingIndex);
        }

        root.SetActive(false);
        isDragging = false;
        transform.localScale = Vector3.one;

        //移除占位符线事件
        UI_OrganizationGraph.instance.lineDrawer.onClear -= AddPlaceholderLine;
        UI_OrganizationGraph.instance.RefreshLine();
    }

    private void AddPlaceholderLine()
    {
        var parent = currentNode.organization.parent as Organization;
        if (parent && UI_OrganizationGraph.instance.TryGetGraphBlock(parent, out var parentContainer))
        {
            UI_OrganizationGraph.instance.lineDrawer.AddLine(new UICustomLineDrawer.Link { Fromelement = parent, StartPort = originPlaceholder.inDock, EndPort = parentContainer.outDock });
        }
        if (targetPlaceholder && tempParentContainer && targetPlaceholder.gameObject.activeSelf)
        {
            UI_OrganizationGraph.instance.lineDrawer.AddLine(new UICustomLineDrawer.Link { Fromelement = tempParentContainer.currentNode.organization, StartPort = targetPlaceholder.inDock, EndPort = tempParentContainer.outDock });
        }
    }

    #endregion

    bool isPointerEnter;
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!currentNode)
        {
            return;
        }
        isPointerEnter = true;
        currentNode.AllowHideFold = AllowHideFold;
        if (!currentNode.organization.Folded && !CommonUIDragHander.Instance.isDraging)
        {
            currentNode.SetFoldToggleDisplayState(true);
        }
    }

    bool AllowHideFold()
    {
        return !isPointerEnter;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        isPointerEnter = false;
        if (!currentNode)
        {
            return;
        }
        currentNode.AllowHideFold = null;
        if (!currentNode.organization.Folded)
        {
            currentNode.SetFoldToggleDisplayState(false);
        }
    }
}
