/*
 * A trigger node that the mission graph can jump to by name. CheckPointName keeps the mission's
 * CheckPointDic mapping that name to this node. MissionGrph.InltMission assigns the name to itself
 * to register each checkpoint, and InvokCheckPoint looks it up. Action records the port, runs the
 * node and resets it to WaitRun.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class MissionCheckPointNode : MissionTriggerNode,I_MissionAction
    {
        [HideInInspector]
        public string _CheckPointName;
        [Node.OnlyLableAttribute]
        public MissionActionLink ActionTrigger;

        public string CheckPointName
        {
            get
            {
                // A node with no stored name gets a new GUID once and then keeps it, so the name
                // stays the same.
                if (_CheckPointName == null)
                {
                    _CheckPointName = System.Guid.NewGuid().ToString();
                }
                return _CheckPointName;
            }
            set
            {
                _CheckPointName = value;

                // This node's old entry is removed first, so a rename leaves one key; the break is
                // needed because changing the dictionary during foreach invalidates the
                // enumerator.
                foreach (var item in CurrentMission.CheckPointDic)
                {
                    if (item.Value == this)
                    {
                        CurrentMission.CheckPointDic.Remove(item.Key);
                        break;
                    }
                }
                // If another node already holds the name, this node stays unregistered instead of
                // replacing that node.
                if (_CheckPointName != null && !CurrentMission.CheckPointDic.ContainsKey(_CheckPointName))
                {
                    CurrentMission.CheckPointDic.Add(_CheckPointName,this) ;
                }
            }
        }

        public void Action(string portName)
        {
            try
            {
                NodeStateData.OnAction(portName);
                Invok();
                NodeStateData.State = NodeStateType.WaitRun;
            }
            catch (System.Exception e)
            {
                // After an exception the state is not reset to WaitRun.
                UnityEngine.Debug.LogException(e);
            }

        }
    }
}
