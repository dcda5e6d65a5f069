/*
 * Two components that choose what a piece of scenery or furniture shows.
 * DislplayElementByGraphicSetting follows the vegetation quality setting: in self mode it toggles
 * its own object by a level threshold, and in child mode it keeps a random fraction of its
 * children active. DynamicMeshFurniture swaps the mesh on a MeshFilter, either at random by weight
 * or by the facility that owns its room. It saves the chosen index as a string so that LoadPO can
 * restore the same mesh.
 */
using FrameworkNs.UtilitiesNs;
using Zennerix;
using System;
using System.Collections.Generic;
using UnityEngine;
using ProjectSchoolNs;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public class DislplayElementByGraphicSetting : MonoBehaviour
    {
        public enum Type
        {
            self,
            child
        }

        /// <summary>
        /// In self mode, level 0 shows only at VeryHigh, and level 5 or more shows at every quality
        /// including Close.
        /// </summary>
        public Type type;
        public int level;
        [Range(0, 1)]
        public float[] persent;

        void Awake()
        {
            // The callback keeps the object in step with later setting changes; OnDestroy removes
            // it again.
            FrameworkNs.Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.VegetationQuality.AddModifyValueChangedCallbackAndInvokeOnce(Referesh);
            Referesh(FrameworkNs.Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.VegetationQuality.RawValue);
        }

        /// <summary>
        /// In self mode a higher level keeps the object visible at lower quality; each lower quality
        /// step raises the level needed by one.
        /// </summary>
        void Referesh(SettingNs.GraphicSettings.VegetationQualityType curConfig)
        {
            switch (type)
            {
                case Type.self:
                    switch (curConfig)
                    {
                        case SettingNs.GraphicSettings.VegetationQualityType.Close:
                            gameObject.SetActive(level > 4);
                            break;
                        case SettingNs.GraphicSettings.VegetationQualityType.VeryLow:
                            gameObject.SetActive(level > 3);
                            break;
                        case SettingNs.GraphicSettings.VegetationQualityType.Low:
                            gameObject.SetActive(level > 2);
                            break;
                        case SettingNs.GraphicSettings.VegetationQualityType.Middle:
                            gameObject.SetActive(level > 1);
                            break;
                        case SettingNs.GraphicSettings.VegetationQualityType.High:
                            gameObject.SetActive(level > 0);
                            break;
                        case SettingNs.GraphicSettings.VegetationQualityType.VeryHigh:
                            gameObject.SetActive(level > -1);
                            break;
                    }
                    break;
                case Type.child:
                    List<Transform> transforms = new List<Transform>();
                    for (int i = 0; i < transform.childCount; i++)
                    {
                        var t = transform.GetChild(i);
                        transforms.Add(t);
                    }
                    // Children are shuffled first, so the kept subset is random rather than the
                    // first ones in hierarchy order.
                    FrameworkNs.UtilitiesNs.CollectionUtility.RandomSort(transforms);
                    if (transforms.Count > 0)
                    {
                        for (int i = 0; i < transforms.Count; i++)
                        {
                            int eEffectEnum = (int)curConfig;

                            if (persent.Length != 0)
                            {
                                // Quality values past the end of the array reuse its last entry;
                                // with 10 children and p 0.35, indices 0 to 3 pass and four stay
                                // active. An empty array leaves the children as they are.
                                float p = persent[Mathf.Min(eEffectEnum, persent.Length - 1)];
                                bool t = ((float)i / transforms.Count) < p;//这个分母是动态的
                                transforms[i].gameObject.SetActive(t);
                            }

                        }
                    }
                    break;
            }
        }

        void OnDestroy()
        {
            FrameworkNs.Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.VegetationQuality.RemoveModifyValueChangedCallbackAndInvokeOnce(Referesh);
        }
    }
    public class DynamicMeshFurniture : FurnitureBehaviour
    {
        public enum Type
        {
            random,
            byFacility
        }
        [Serializable]
        public struct MeshConfig
        {
            public Mesh mesh;
            public float probility;
        }
        [Serializable]
        public struct MeshFacilityConfig
        {
            public Mesh mesh;
            [WorldNs.FacilityNs.FacilitySelector]
            public long[] facilityIds;
        }
        /// <summary>
        /// random picks from meshs by weight; byFacility picks from FacilityMeshs by the id of the
        /// owning facility.
        /// </summary>
        public Type type;
        public MeshConfig[] meshs;
        public MeshFilter filter;
        /// <summary>
        /// Index into meshs or FacilityMeshs, depending on type; this is the value SavePO stores.
        /// </summary>
        public int index;
        public MeshFacilityConfig[] FacilityMeshs;
        protected override void OnInit()
        {
            base.OnInit();
            // Falls back to the first MeshFilter under the object; with none found, the behaviour
            // does nothing.
            if (filter == null)
            {
                filter = GetComponentInChildren<MeshFilter>();
            }
            if (filter == null)
            {
                return;
            }
            switch (type)
            {
                case Type.random:
                    RandomMeshIndex();
                    break;
                case Type.byFacility:
                    // Removing before adding prevents a second handler if OnInit runs again.
                    CurrentFurniture.OnOwnerChange -= SetMeshIndexByFcility;
                    CurrentFurniture.OnOwnerChange += SetMeshIndexByFcility;
                    break;
                default:
                    break;
            }

        }
        public override void OnFurnitureDestory()
        {
            base.OnFurnitureDestory();
            CurrentFurniture.OnOwnerChange -= SetMeshIndexByFcility;
        }
        private void SetMeshIndexByFcility(Area obj)
        {
            // Only owners that are rooms map to a facility.
            if (CurrentFurniture.Owner is not Zennerix.Map.Room room)
            {
                return;
            }
            if (MapModule.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out var mapFacility) && mapFacility.Owner != null
            && mapFacility.Facility != null)
            {
                long id = mapFacility.Facility.Id;
                // The first config whose id list contains the facility id wins, and the search
                // stops there.
                index = 0;
                for (int i = 0; i < FacilityMeshs.Length; i++)
                {
                    for (int j = 0; j < FacilityMeshs[i].facilityIds.Length; j++)
                    {
                        if (id == FacilityMeshs[i].facilityIds[j])
                        {
                            index = i;
                            filter.sharedMesh = FacilityMeshs[index].mesh;
                            return;
                        }
                    }
                }
            }


        }

        private void RandomMeshIndex()
        {
            float[] ps = new float[meshs.Length];
            for (int i = 0; i < meshs.Length; i++)
            {
                ps[i] = meshs[i].probility;
            }
            index = ProbabilityTool.GetCurOne(ps);
            filter.sharedMesh = meshs[index].mesh;
        }
        public override string SavePO()
        {
            return index.ToString();
        }

        public override void LoadPO(string str)
        {
            if (filter == null)
            {
                filter = GetComponentInChildren<MeshFilter>();
            }
            if (filter == null)
            {
                return;
            }
            // A string that is not an integer loads as index 0, and the index is clamped to the
            // array, so a saved 7 with three meshes shows the last one.
            index = int.TryParse(str, out var _index) ? _index : 0;
            switch (type)
            {
                case Type.random:
                    if (meshs.IsNotNullOrEmpty())
                    {
                        filter.sharedMesh = meshs[Mathf.Clamp(index, 0, meshs.Length - 1)].mesh;
                    }
                    break;
                case Type.byFacility:
                    if (FacilityMeshs.IsNotNullOrEmpty())
                    {
                        filter.sharedMesh = FacilityMeshs[Mathf.Clamp(index, 0, FacilityMeshs.Length - 1)].mesh;
                    }
                    break;
                default:
                    break;
            }

        }
    }
}
