/*
 * Marks a dirty area on the map around the acting character's grid cell through the cleanliness
 * submodule. The range, intensity and falloff come from the node, and a trash item is added when
 * enabled. An exception from the call is logged, and the node ends at once through its only
 * output.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace CharacterBehaviour
{
    [XNode.Node.NodeWidth(300)]
    public class DirtyBomb : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [XNode.Node.Output(connectionType = XNode.Node.ConnectionType.Override)] public Empty outOnEndWaite;

        public float DirtyIntensity;
        public float falloff;
        public int DirtyRange;

        public bool createTrashItem;
        public GameItem TrashItem;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new DirtyBombBehaviour();
        }

        public class DirtyBombBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<DirtyBomb>
        {
            protected override void OnStart()
            {
                try
                {
                    // Reads the TrashItem input and falls back to the field. With createTrashItem
                    // off, either value is discarded and null is passed.
                    var item = GetInputValue("TrashItem", Node.TrashItem);
                    if (!Node.createTrashItem)
                    {
                        item = null;
                    }
                    var centerIndex = new Vector3Int(CharacterEntity.GridPosition.x, 0, CharacterEntity.GridPosition.z);
                    // The grid y is divided by 2.5 and rounded: y 5 gives 2, y 6 gives 2 (from
                    // 2.4), and y 7 gives 3 (from 2.8). x and z are used as they are.
                    centerIndex.y = Mathf.RoundToInt(CharacterEntity.GridPosition.y / 2.5f);
                    Module<MapModule>.Instance.CleanlinessSubModule.SerDirtyArea(centerIndex, Node.DirtyRange, Node.DirtyIntensity, Node.falloff, item);
                }
                catch (System.Exception e)
                {
                    // Catching here keeps End reached even when the area call throws.
                    Debug.LogException(e);
                }
                this.End();
            }

            protected override void OnEnd()
            {
                OutPutNodeName = nameof(outOnEndWaite);
            }
        }
    }
}
