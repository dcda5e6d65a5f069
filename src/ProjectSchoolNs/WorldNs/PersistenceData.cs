/*
 * Serializable persistence records for map state: building points with a style, per-cell
 * cleanliness, facilities, furniture with placement, durability, behaviour strings and style
 * choices, outside names and outside block lists. Obsolete string GUID fields sit next to the long
 * instance, template and room id fields.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.UINs.SelectBoxNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using Zennerix;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.WorldNs
{
    namespace PersistentNs
    {
        [Serializable]
        public struct BuildingPoint_PO
        {
            public Vector3Int Point;
            public int StyleID;
        }

        [Serializable]
        public struct CleanlinessItem_PO
        {
            public Vector3Int Pos;
            public float Cleanliness;
        }

        [Serializable]
        public struct FacilityItem_PO
        {
            [Obsolete("Use InstanceId")]
            public string Guid;
            /// <summary>
            /// Long instance and template ids stand next to the Obsolete string fields, and the
            /// Obsolete attribute points to them by name.
            /// </summary>
            public long InstanceId;
            public long TemplateId;
            public int overwrideWallID;
            public int overwrideGroundID;
            [Obsolete("use TemplateId")]
            public string TemplateGuid;
            
            [Obsolete("Use RoomInstanceId")]
            public string RoomGuid;
            public long RoomInstanceId;
        }

        [Serializable]
        public struct FurnitureItem_PO
        {
            [Obsolete]
            public string Guid;
            public long InstanceId;
            [Obsolete]
            public string TemplateGuid;
            public long TemplateId;
            /// <summary>
            /// Point is an integer grid cell while Size is a float Vector3.
            /// </summary>
            public Vector3Int Point;
            public int FaceDir;
            public Vector3 Size;
            public bool IsLock;
            public float quality; // 耐久度
            /// <summary>
            /// Behaviour state is kept as an array of strings, one per entry, and the style
            /// selections as ints.
            /// </summary>
            public string[] behaviourPO;
            public int[] styleSelection;
            
            public bool isBroken;
        }

        [Serializable]
        public struct OutSide_PO
        {
            public string OutSideName;
        }

        [Serializable]
        public struct OutSideBlock_PO
        {
            /// <summary>
            /// FormerlySerializedAs makes Unity fill blocks from data serialized under the name PO.
            /// </summary>
            [FormerlySerializedAs("PO")]
            public List<OutsideBlockItem_PO> blocks;
        }
    } // namespace PersistentNs
} // namespace ProjectSchoolNs.WorldNs
