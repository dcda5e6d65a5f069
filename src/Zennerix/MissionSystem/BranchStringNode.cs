/*
 * Compares a string against each entry in branches and activates the output port at every matching
 * index. The string comes from the connected value port, or from the stored field when nothing is
 * connected. elsePort fires only when no entry matched.
 */
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)] //设置宽度
    public class BranchStringNode : MissionActionNode
    {
        public string[] branches;

        public string value;

        public MissionActionLink[] OutPort;

        public MissionActionLink elsePort;

        //不能把InPut作为属性暴露在Graph里，否则这里传进来的input可能会错误
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            //在这里判断是否连接了输入节点Input
            value = GetInputValue("value", value);

            var hasConnect = false;
            for (int i = 0; i < branches.Length; i++)
            {
                if (branches[i] == value)
                {
                    // Dynamic port names are the field name, a space and the index, so a match at
                    // index 2 activates "OutPort 2". Duplicate entries each fire their own port.
                    Activate($"{nameof(OutPort)} {i}");
                    hasConnect = true;
                }
            }

            if (!hasConnect)
            {
                Activate(nameof(elsePort));
            }
        }
    }
}
