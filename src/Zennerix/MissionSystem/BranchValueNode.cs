/*
 * Sends mission flow to every output whose valueStep range contains the input value. Each range is
 * half-open, running from x up to but not including y. If no range matches, the fallback link
 * fires and an error is logged with the mission name, node id and value.
 */
using UnityEngine;
using XNode;
using FrameworkNs.UtilitiesNs;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)] //设置宽度
    public class BranchValueNode : MissionActionNode
    {
        //输入的分段范围
        [Input(dynamicPortList = true, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        public Vector2[] valueStep;

        //各个端口的唯一名称
        public string[] portName;

        //输入值
        public float value;

        //输出端口数量。当输入值处于valueStep的一个范围内，就继续Connect到对应索引的输出端
        public MissionActionLink[] OutPort;

        //输入值并不会满足所有的条件，需要处理其它情况
        public MissionActionLink fallback;

        //不能把InPut作为属性暴露在Graph里，否则这里传进来的input可能会错误
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            value = GetInputValue("value", value);
            int index = 0;
            bool hasConnect = false;

            // Ranges are checked in order and independently, so overlapping ranges can fire
            // several outputs. With ranges (0,3) and (3,6), a value of 3 misses the first range
            // and reaches only OutPort 1.
            foreach (var range in valueStep)
            {
                //遍历所有分支，符合要求的都激活
                if (value >= range.x && value < range.y) //这里写左闭右开，因为基本上都是用int，拿0-3比方，输入3就会连不到任何一个区间里
                {
                    // index follows the position in valueStep, which gives port names such as
                    // "OutPort 0".
                    TryActionConnectNode($"{nameof(OutPort)} {index}");
                    hasConnect = true;
                }

                index++;
            }

            if (!hasConnect)
            {
                Activate(nameof(fallback));
                Debug.LogError($"{nameof(BranchValueNode)}没有任何符合条件的分支. mission: {this.CurrentMission.name}, node id: {this.NodeId}, value: {this.value}");
            }
        }
    }
}
