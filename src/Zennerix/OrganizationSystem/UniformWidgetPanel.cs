using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace Zennerix.OrganizationSystem
{
    /// <summary>
    /// 校服设置面板：打开时绑定一个 UniformWidget
    /// </summary>
    public class UniformWidgetPanel : UIPanelBase
    {
        /// <summary>
        /// 共用的空物品占位：格子显示为空
        /// </summary>
        public static readonly GameItem empty = ScriptableObject.CreateInstance<GameItem>();

        private UniformWidget uniformWidget;

        public UniformWidget UniformWidget => uniformWidget;

        public void SetData(UniformWidget uniformWidget)
        {
            this.uniformWidget = uniformWidget;
        }
    }
}
