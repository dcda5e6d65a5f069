using System;

namespace CharacterBehaviourNodes
{
    /// <summary>
    /// 角色行为节点的登记信息：编号、创建菜单中的路径和说明
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NodeAttribute : Attribute
    {
        /// <summary>
        /// 节点编号
        /// </summary>
        public int id;

        /// <summary>
        /// 编号是否为正式编号
        /// </summary>
        public bool pro_id;

        /// <summary>
        /// 创建菜单中的路径
        /// </summary>
        public string path;

        public string description;
    }
}
