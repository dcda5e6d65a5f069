/*
 * A mission branch node that checks whether the map holds furniture and follows haveThisFurniture
 * or dontHaveThisFurniture. By default it looks up the chosen interactive slot type in the
 * furniture sub-module's slot dictionary. With useInteactiveSlot off, it looks up the furniture
 * type in the type dictionary instead. Either way, furniture counts as present only when the
 * stored collection exists and has at least one entry.
 */
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(600)] // based on value size
    public class CheckFurnitureNode : MissionActionNode
    {

        public InteractiveSlotSelector Furniture;
        /// <summary>
        /// Chooses which of the two selectors is read; the other one is ignored.
        /// </summary>
        [SerializeField] private bool useInteactiveSlot=true;
        public FurnitureTypeSelector furnitureType;
        public MissionActionLink haveThisFurniture;
        public MissionActionLink dontHaveThisFurniture;

        

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (useInteactiveSlot)
                {
                // When the key exists but its list is null or empty, it counts as no furniture.
                if (FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.SlotDic.ContainsKey(Furniture.InteractiveSlotTypeID))
                {
                    if (FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.SlotDic.GetValueOrDefault(Furniture.InteractiveSlotTypeID) != null)
                    {
                        if (FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.SlotDic.GetValueOrDefault(Furniture.InteractiveSlotTypeID)?.Count > 0)
                        {
                            TryActionConnectNode("haveThisFurniture");
                            return;
                        }
                    }
                    TryActionConnectNode("dontHaveThisFurniture");
                    return;
                }
                else
                {
                    TryActionConnectNode("dontHaveThisFurniture");
                    return;
                }
                }
            else
            {
                // A missing key, a null collection or an empty one all lead to
                // dontHaveThisFurniture, the same outcome as in the slot branch.
                if (FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.TypeDic.GetValueOrDefault(furnitureType.FurnitureTypeID)?.Count > 0)
                {
                    TryActionConnectNode("haveThisFurniture");
                    return;
                }
                else
                {
                    TryActionConnectNode("dontHaveThisFurniture");
                    return;
                }
            }
        }

        
    }

}
