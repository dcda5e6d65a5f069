/*
 * Makes a hidden character appear by asking a randomly chosen open spawn area to spawn it, then
 * waits until IsSpawn is set. OnStart gathers open areas of the requested type, or of every type
 * when the type is None or absent from the map, and sends the request. OnUpdate ends the node once
 * IsSpawn is true, or reruns OnStart when no area was picked.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.PoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.Serialization;
using XNode;

namespace CharacterBehaviour
{
    [NodeWidth(300)]
    public class SpawnNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;


        [Output(connectionType = ConnectionType.Multiple)]
        public Empty outNode;

        /// <summary>
        /// Keeps values saved under the old field name SpawnAreaName.
        /// </summary>
        [FormerlySerializedAs("SpawnAreaName")]
        public SpawnArea.SpaenAreaType spawnAreaType;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(
            ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new SpawnNodeBehaviour
            {
            };
        }


        public class SpawnNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<SpawnNode>
        {
            private SpawnArea.SpaenAreaType spawnAreaType;

            SpawnArea curArea;

            /// <summary>
            /// Public flag that the node polls on each update; it is cleared at every start and is
            /// not set in this class.
            /// </summary>
            public bool IsSpawn;

            protected override void OnStart()
            {
                // An already visible character needs no spawn, so the node ends at once.
                if (CharacterEntity.IsVisible)
                {
                    End();
                    return;
                }

                curArea = null;
                IsSpawn = false;
                // The port value takes precedence over the node's field.
                spawnAreaType = GetInputValue("spawnAreaType", Node.spawnAreaType);
                // The list comes from a collection pool scope and is used only inside this using
                // block.
                using (var spawnAreaList = CollectionPool.GetCollectionScope<List<SpawnArea>>())
                {
                    if (spawnAreaType == SpawnArea.SpaenAreaType.None ||
                        !Module<MapModule>.Instance.MapRoot.SpawnAreas.ContainsKey(spawnAreaType))
                    {
                        foreach (var areaGroup in Module<MapModule>.Instance.MapRoot.SpawnAreas)
                        {
                            foreach (var item in areaGroup.Value)
                            {
                                if (item.isOpen)
                                    spawnAreaList.Collection.Add(item);
                            }
                        }
                    }
                    else
                    {
                        if (Module<MapModule>.Instance.MapRoot.SpawnAreas.ContainsKey(spawnAreaType))
                        {
                            foreach (var item in Module<MapModule>.Instance.MapRoot.SpawnAreas[spawnAreaType])
                            {
                                if (item.isOpen)
                                    spawnAreaList.Collection.Add(item);
                            }
                        }
                    }

                    // With no open area, no request is sent, IsSpawn stays false and the node
                    // waits in OnUpdate, where the areas are checked again.
                    if (spawnAreaList.HasItem)
                    {
                        // Picks a random open area with CydaLin.Kit.GetRandomRange over the list
                        // count. Once curArea is set, OnUpdate stops rerunning OnStart and only
                        // waits for IsSpawn.
                        curArea = spawnAreaList.Collection[CydaLin.Kit.GetRandomRange(0, spawnAreaList.Collection.Count)];
                        curArea.SpawnRequest(this);
                    }
                }
            }

            protected override void OnUpdate()
            {
                if (IsSpawn)
                {
                    End();
                }
                else if (curArea == null)
                {
                    OnStart();
                }
            }

            protected override void OnEnd()
            {
                OutPutNodeName = "outNode";
                // The base OnEnd runs after the output port name is set.
                base.OnEnd();
            }
        }
    }
}
