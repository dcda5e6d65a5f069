/*
 * A dispatch progress node that reports itself as point-based through isPoint and leaves all other
 * behavior, OnAction included, to its base class.
 */
using System.Numerics;
using Zennerix.MissionSystem;
using MathfGraph;
using XNode;
using BigInteger = System.Numerics.BigInteger;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    /// <summary>
    /// 派遣系统进度的节点
    /// </summary>
    [Node.NodeWidth(500)]
    public class DispatchPointProgress : BaseDipstchProgress
    {
        protected override bool isPoint => true;

        protected override void OnAction(string port, ref NodeStateType state)
        {
            base.OnAction(port,ref state);
        }
    }
}
