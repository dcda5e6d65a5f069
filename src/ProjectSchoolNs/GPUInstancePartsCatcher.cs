/*
 * Captures every instance held by the GPU instance drawers, stores it in a binary file, and
 * replays it into the V3 drawer group. Catch only sets a flag. The next LateUpdate, which also
 * runs in edit mode, copies the five size buckets of each drawer from the V2 dictionary and
 * GPUInstanceDrawerGroupV3 into CatchDatas and CatchDatasV3. SaveState and LoadState pass both
 * lists through InstanceObjectGroup with Odin binary serialization. Draw submits them to
 * GPUInstanceDrawerGroupV3.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static GPUInstanceDrawerGroup;
using static GPUInstanceDrawer;

namespace ProjectSchoolNs
{
    [ExecuteInEditMode]
    [DefaultExecutionOrder(-1)]
    public class GPUInstancePartsCatcher : SerializedMonoBehaviour
    {
        /// <summary>
        /// Reports -1 when a list is null, which separates never caught or loaded from an empty
        /// capture.
        /// </summary>
        public float V2Count => CatchDatas != null ? CatchDatas.Count : -1;
        public float V3Count => CatchDatasV3 != null ? CatchDatasV3.Count : -1;

        [Serializable]
        public class InstanceObjectPO
        {
            public int ControlID;
            public int materialID;
            public Vector4 GeoCfg;
            public Vector4 PosCfg;
            public Vector4 rotCfg;
            public Matrix4x4 offsetTransform;
            public Vector4 CustomData;
            public Vector4 CustomData2;
            public Vector4 CustomData3;
            public Vector4 CustomData4;

            public static implicit operator InstanceObjectPO (GPUInstanceDrawer.InstanceObject a)
            {
                return new InstanceObjectPO
                {
                    ControlID = a.ControlID,
                    materialID = a.materialID,
                    GeoCfg = a.GeoCfg,
                    PosCfg = a.PosCfg,
                    rotCfg = a.rotCfg,
                    offsetTransform = a.offsetTransform,
                    CustomData = a.CustomData,
                    CustomData2 = a.CustomData2,
                    CustomData3 = a.CustomData3,
                    CustomData4 = a.CustomData4,

                };
            }

            public static implicit operator GPUInstanceDrawer.InstanceObject(InstanceObjectPO a)
            {
                return new GPUInstanceDrawer.InstanceObject
                {
                    ControlID = a.ControlID,
                    materialID = a.materialID,
                    GeoCfg = a.GeoCfg,
                    PosCfg = a.PosCfg,
                    rotCfg = a.rotCfg,
                    offsetTransform = a.offsetTransform,
                    CustomData = a.CustomData,
                    CustomData2 = a.CustomData2,
                    CustomData3 = a.CustomData3,
                    CustomData4 = a.CustomData4,

                };
            }

            public static implicit operator InstanceObjectPO(GPUInstancingObject a)
            {
                return new InstanceObjectPO
                {
                    ControlID = a.ControlID,
                    materialID = a.materialID,
                    GeoCfg = a.GeoCfg,
                    PosCfg = a.PosCfg,
                    rotCfg = a.rotCfg,
                    offsetTransform = a.offsetTransform,
                    CustomData = a.CustomData,
                    CustomData2 = a.CustomData2,
                    CustomData3 = a.CustomData3,
                    CustomData4 = a.CustomData4,

                };
            }

            public static implicit operator GPUInstancingObject(InstanceObjectPO a)
            {
                return new GPUInstancingObject
                {
                    ControlID = a.ControlID,
                    materialID = a.materialID,
                    GeoCfg = a.GeoCfg,
                    PosCfg = a.PosCfg,
                    rotCfg = a.rotCfg,
                    offsetTransform = a.offsetTransform,
                    CustomData = a.CustomData,
                    CustomData2 = a.CustomData2,
                    CustomData3 = a.CustomData3,
                    CustomData4 = a.CustomData4,

                };
            }
        }

        [Serializable]
        public class InstanceObjectGroup
        {
            /// <summary>
            /// data1 carries the V2 capture and data2 the V3 capture; LoadState reads each back
            /// into the matching list.
            /// </summary>
            public List<InstanceObjectPO> data1;
            public List<InstanceObjectPO> data2;
        }

        public string path => UnityEngine.Application.dataPath + "/CatcherData";
        public string filePath => path + "/" + FildName;
        /// <summary>
        /// The initializer gives each new component a distinct file name; a value saved with the
        /// component replaces it on load.
        /// </summary>
        public string FildName = "newCatchData" + Guid.NewGuid().ToString();

        [HideInInspector]
        public List<InstanceObject> CatchDatas;
        [HideInInspector]
        public List<GPUInstancingObject> CatchDatasV3;

        /// <summary>
        /// Both lists must first be filled by a catch or a load, since a null list makes its
        /// foreach throw; the file is written into CatcherData under Application.dataPath.
        /// </summary>
        public void SaveState()
        {
            InstanceObjectGroup instanceObjectGroup = new InstanceObjectGroup();
            instanceObjectGroup.data1 = new List<InstanceObjectPO>();
            instanceObjectGroup.data2 = new List<InstanceObjectPO>();
            foreach (var item in CatchDatas)
            {
                instanceObjectGroup.data1.Add(item);
            }

            foreach (var item in CatchDatasV3)
            {
                instanceObjectGroup.data2.Add(item);
            }

            var data = SerializationUtility.SerializeValue(instanceObjectGroup, DataFormat.Binary);

            File.WriteAllBytes(filePath, data);
        }


        public void LoadState()
        {
            // A missing file leaves the current lists unchanged; otherwise both lists are
            // replaced, not merged.
            if (!File.Exists(filePath))
                return;
            var data = File.ReadAllBytes(filePath);
            var instanceObjectGroup = SerializationUtility.DeserializeValue<InstanceObjectGroup>(data, DataFormat.Binary);
            CatchDatas = new List<GPUInstanceDrawer.InstanceObject>();
            CatchDatasV3 = new List<GPUInstancingObject>();

            foreach (var item in instanceObjectGroup.data1)
            {
                CatchDatas.Add(item);
            }
            
            foreach (var item in instanceObjectGroup.data2)
            {
                CatchDatasV3.Add(item);
            }
        }

        bool NeedCatch;
        public void Catch()
        {
            NeedCatch = true;
        }

        /// <summary>
        /// The capture runs once per Catch request and then clears the flag; each run rebuilds
        /// CatchDatas from scratch.
        /// </summary>
        private void LateUpdate()
        {
            if (!NeedCatch)
                return;

            CatchDatas = new List<GPUInstanceDrawer.InstanceObject>();
            foreach (var item in DrawerDic)
            {
                // The 128 to 2048 buckets are appended in order, so each drawer's objects stay
                // together in the list.
                CatchDatas.AddRange(item.Value.Drawer128.InstanceObjectList);
                CatchDatas.AddRange(item.Value.Drawer256.InstanceObjectList);
                CatchDatas.AddRange(item.Value.Drawer512.InstanceObjectList);
                CatchDatas.AddRange(item.Value.Drawer1024.InstanceObjectList);
                CatchDatas.AddRange(item.Value.Drawer2048.InstanceObjectList);
            }
            
            CatchDatasV3 = new List<GPUInstancingObject>();
            foreach (var item in GPUInstanceDrawerGroupV3.DrawerDic)
            {
                CatchDatasV3.AddRange(item.Value.Drawer128.objects);
                CatchDatasV3.AddRange(item.Value.Drawer256.objects);
                CatchDatasV3.AddRange(item.Value.Drawer512.objects);
                CatchDatasV3.AddRange(item.Value.Drawer1024.objects);
                CatchDatasV3.AddRange(item.Value.Drawer2048.objects);
            }

            NeedCatch = false;
        }

        [ContextMenu("Draw")]
        public void Draw()
        {
            foreach (var item in CatchDatasV3)
            {
                GPUInstanceDrawerGroupV3.AddInstanceObject(item, null);
            }

            foreach (var item in CatchDatas)
            {
                // Two implicit conversions: InstanceObject to InstanceObjectPO, then
                // InstanceObjectPO to a new GPUInstancingObject.
                InstanceObjectPO po = item;
                GPUInstancingObject instancingObject = po;
                GPUInstanceDrawerGroupV3.AddInstanceObject(instancingObject, null);
            }
        }

        public void Clear()
        {
            // Only CatchDatasV3 entries are removed from the renderer here.
            foreach (var item in CatchDatasV3)
            {
                item.RemoveFromRenderer();
            }
        }
    }
}
