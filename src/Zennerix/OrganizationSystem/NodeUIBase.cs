/*
 * Holds only three inspector-assigned references and no logic; being abstract, it must be
 * subclassed before it can serve as a node view.
 */
using UnityEngine;
using UnityEngine.UI;
using Zennerix.CommonUI;

namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// 图结构中一个节点的界面：入口（连向父节点的线的端点）、出口（连向子节点的线的端点）和点击按钮。
    /// 拖拽回调由所在的 NodeContainer 设置
    /// </summary>
    public abstract class NodeUIBase : CommonUIElement
    {
        public RectTransform inPort;
        public RectTransform outPort;
        public Button button;
    }
}
