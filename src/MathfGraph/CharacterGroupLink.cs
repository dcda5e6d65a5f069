using System;

namespace MathfGraph
{
    /// <summary>
    /// 连线端口类型：传递一组角色（值由输出节点给出）
    /// </summary>
    [Serializable]
    public class CharacterGroupLink
    {
    }
}
