/*
 * Sends mission flow to the True or False link according to a boolean. The boolean comes from a
 * connected node, or from the stored InPut value when nothing is connected.
 */
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    //一个判断节点，根据返回的Boolean判断走向
    //支持Return的节点都可以接入
    [XNode.Node.NodeWidth(120)] //设置宽度
    public class BranchBoolNode : MissionActionNode
    {
        public bool InPut = false;

        public MissionActionLink True;
        public MissionActionLink False;

        //不能把InPut作为属性暴露在Graph里，否则这里传进来的input可能会错误
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            //在这里判断是否连接了输入节点Input
            InPut = GetInputValue("InPut", InPut);

            if (InPut)
            {
                Activate(nameof(True));
            }
            else
            {
                Activate(nameof(False));
            }
        }
    }
}
