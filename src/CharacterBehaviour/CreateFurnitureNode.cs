/*
 * Creates a furniture piece near the acting character's position through the map module and stores
 * the result in graph memory under KeyData. When CloseInteractiveSlotData is set and creation
 * succeeded, it also stores the interactive slot of that furniture closest to the character. It
 * finishes in the same call and leaves through its only output.
 */
using FrameworkNs;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace CharacterBehaviour
{
    public class CreateFurnitureNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)]
        public Empty outNode;
        public bool debugPause;

        /// <summary>
        /// range1 and range2 are passed unchanged, together with the position, to
        /// TryCreateFurnitureByPos, and that call decides how they bound placement.
        /// </summary>
        public int range1 = 5;
        public int range2 = 10;
        public string KeyData;
        public Furniture furniture;
        public string CloseInteractiveSlotData;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new CreateFurnitureNodeBehaviour();
        }

        class CreateFurnitureNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CreateFurnitureNode>
        {
            protected override string OnGetState()
            {
                return "正在调试";
            }

            protected override void OnStart()
            {
                var pos = CharacterBehaviourGraphBehaviour.CharacterEntity.GetPosition();
                var instance = Module<MapModule>.Instance.MapFurnitureSubModule.TryCreateFurnitureByPos(Node.furniture, pos, Node.range1, Node.range2);
                // Written even when creation returned null; in that case the slot search below is
                // skipped.
                CharacterBehaviourGraphBehaviour.Memory.SetPorperty(Node.KeyData, instance);
                if (instance != null && !string.IsNullOrEmpty(Node.CloseInteractiveSlotData))
                {
                    // Keeps the slot with the smallest straight-line distance from the character
                    // and skips null entries. For slots at distances 3 and 1.5, the 1.5 slot wins.
                    // On a tie the lower index is kept, because the comparison is strict.
                    float minDis = float.MaxValue;
                    InteractiveSlot minSlot = null;
                    for (int i = 0; i < instance.interactiveSlot.Length; i++)
                    {
                        var slot = instance.interactiveSlot[i];
                        var dis = slot != null ? Vector3.Distance(pos, slot.GetPosition()) : float.MaxValue;
                        if (slot != null && dis < minDis)
                        {
                            minSlot = slot;
                            minDis = dis;
                        }
                    }
                    // If the array is empty or every entry is null, the slot key is left
                    // untouched.
                    if (minSlot != null)
                    {
                        CharacterBehaviourGraphBehaviour.Memory.SetPorperty(Node.CloseInteractiveSlotData, minSlot);
                    }
                }
                End();
            }

            protected override void OnEnd()
            {
                // The node has only one output, so the port is fixed here.
                OutPutNodeName = nameof(outNode);
            }
        }
    }
}
