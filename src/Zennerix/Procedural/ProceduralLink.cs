using System;

namespace Zennerix.Procedural
{
    /// <summary>
    /// 程序化节点之间连线用的端口类型，本身不带数据：值由输出节点的 OnGetValue 给出
    /// </summary>
    [Serializable]
    public class ProceduralLink
    {
    }
}
