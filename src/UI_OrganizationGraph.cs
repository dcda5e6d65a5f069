/*
 * Displays the organization tree as a graph built by CommonGraphUI, rooted at OrganizationModule's
 * root organization and rebuilt each time the object is enabled. Each node block is a
 * NodeContainer wrapping a copy of the node card prefab. Child blocks are nested under their
 * parent's ChildRoot, so destroying a block must also drop its descendants' records. The static
 * instance lets other code rebuild one organization's node with CreateNode or scroll to it with
 * OpenAndFocus.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CommonUI;
using Zennerix.OrganizationSystem;

/// <summary>
/// 组织架构图：从根组织起，每个组织一个 NodeContainer（内含节点卡片），子组织放在父容器的 ChildRoot 下，
/// 折叠的组织不生成子节点；线条由 CommonGraphUI 绘制
/// </summary>
public class UI_OrganizationGraph : CommonGraphUI
{
    /// <summary>
    /// Set by the most recent Awake and cleared only when that same object is destroyed.
    /// </summary>
    public static UI_OrganizationGraph instance;

    public ScrollRect scrollRect;
    /// <summary>
    /// 图的内容根，大小随节点变化，滚动时移动的就是它
    /// </summary>
    public ChildSizeLayout childSizeLayout;

    [SerializeField]
    private NodeContainer nodeContainerPrefab;
    [SerializeField]
    private OrganizationNodeUIBase nodePrefab;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void OnEnable()
    {
        // No graph is drawn while there is no root organization.
        RootElement = Module<OrganizationModule>.Instance.RootOrganization;
        if (RootElement != null)
        {
            ShowGraph();
        }
    }

    public override void ShowGraph()
    {
        base.ShowGraph();
        if (childSizeLayout)
        {
            // Marks the content layout for a later size update once the base class has created the
            // nodes.
            childSizeLayout.DelaySetDirty();
        }
    }

    protected override CommonGraphBlock CreateNodeBlockUI(I_CommonGraphElement element)
    {
        var container = Instantiate(nodeContainerPrefab);
        var node = Instantiate(nodePrefab);
        // The cast assumes every element handed in by the base class is an Organization.
        node.SetData((Organization)element);
        container.SetNode(node);
        return container;
    }

    /// <summary>
    /// 子孙节点的界面随之销毁，所以它们的记录也一并移除
    /// </summary>
    protected override void DestroyNodeBlockUI(CommonGraphBlock block)
    {
        // GetComponentsInChildren also returns the block itself and inactive children, hence the
        // self check and the true argument.
        foreach (var child in block.GetComponentsInChildren<CommonGraphBlock>(true))
        {
            if (child != block && child.Element != null)
            {
                RemoveGraphBlock(child.Element);
            }
        }
        Destroy(block.gameObject);
    }

    /// <summary>
    /// 按组织当前的折叠状态（重新）生成它的节点，放在父组织节点的 ChildRoot 下
    /// </summary>
    public CommonGraphBlock CreateNode(Organization organization)
    {
        // Falls back to the graph root for the root organization, or when the parent has no block
        // or no ChildRoot.
        RectTransform parent = GraphRoot;
        if (organization.Parent != null && TryGetGraphBlock(organization.Parent, out var parentBlock) && parentBlock.ChildRoot)
        {
            parent = parentBlock.ChildRoot;
        }
        return CreateNode(organization, parent, !organization.Folded);
    }

    public bool TryGetNodeContainer(OrganizationBase organization, out NodeContainer container)
    {
        container = null;
        // An organization that is not a graph element, or has no block yet, returns false with
        // container null.
        if (organization is not I_CommonGraphElement element || !TryGetGraphBlock(element, out var block))
        {
            return false;
        }
        container = block as NodeContainer;
        return container != null;
    }

    /// <summary>
    /// 打开组织面板，并把该组织的节点移到滚动视图的中心
    /// </summary>
    public void OpenAndFocus(Organization organization)
    {
        UI_Main.Instance.OrganizationPanel.OpenPanel();
        // If the object was inactive and its parents are active, activating it runs OnEnable,
        // which rebuilds the graph before the lookup below.
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        if (organization == null || !TryGetNodeContainer(organization, out var container) || !scrollRect || !childSizeLayout)
        {
            return;
        }
        // World-space offset from the viewport's position to the node; moving the content by its
        // negative brings the node there, e.g. a node 200 units right of it moves the content 200
        // units left.
        var dis = container.NodeRoot.position - scrollRect.transform.position;
        childSizeLayout.transform.position -= dis;
        // Clamping the normalized positions pulls the content back inside its scroll range, so a
        // node near an edge may end up off centre.
        scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
        scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
    }
}
