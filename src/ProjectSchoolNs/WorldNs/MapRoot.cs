/*
 * Scene root of a map. It exposes the facility, selection-bound and school-gate transforms, the
 * nav mesh surfaces, the map collider, a preview camera, and named groups of tagged marker
 * objects. Inlt fills PointGroupDic by tag, and GetRandomPoint and GetNearestPoint pick from those
 * groups, so Inlt must run before either of them is used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using FrameworkNs;
using Zennerix.Map;

namespace ProjectSchoolNs.WorldNs
{
    public class MapRoot : MonoBehaviour
    {
        [SerializeField]
        Transform facilityRoot;

        public Transform FacilityRoot => facilityRoot;

        [SerializeField]
        Transform selectBoundRoot;

        public Transform SelectBoundRoot => selectBoundRoot;

        public UIRangeBound uIRangeBound;

        [SerializeField]
        List<NavMeshSurface> navMeshSurfaces;

        public List<NavMeshSurface> NavMeshSurfaces => navMeshSurfaces;

        [SerializeField]
        MapCollider mapCollider;

        /// <summary>
        /// Spawn areas bucketed by SpaenAreaType; the set for each type holds no duplicates.
        /// </summary>
        public Dictionary<SpawnArea.SpaenAreaType, HashSet<SpawnArea>> SpawnAreas = new Dictionary<SpawnArea.SpaenAreaType, HashSet<SpawnArea>>();

        /// <summary> Tag名称->游戏物体组</summary>
        public Dictionary<string, GameObject[]> PointGroupDic = new Dictionary<string, GameObject[]>();

        public MapCollider MapCollider => mapCollider;

        public Transform SchoolGateRoot;

        public MapPreviewCamera mapPreviewCamera;

        /// <summary>
        /// Clears and rebuilds the groups from active objects that carry the MapExitPoint or
        /// AdoptPoint tag. Objects tagged later are missed until this runs again, and
        /// FindGameObjectsWithTag throws if a tag is not defined.
        /// </summary>
        public void Inlt()
        {
            List<string> tags = new List<string>();
            tags.Add("MapExitPoint");
            tags.Add("AdoptPoint");
            PointGroupDic.Clear();
            foreach (string item in tags)
            {
                PointGroupDic[item] = CollectObject(item);
            }
        }

        GameObject[] CollectObject(string tagName)
        {
            return GameObject.FindGameObjectsWithTag(tagName);
        }


        /// <summary>
        /// 获取同标签的随机点
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        public Transform GetRandomPoint(string groupName)
        {
            Transform transform = null;
            // An unknown group name throws from the dictionary indexer; an empty group returns
            // null.
            GameObject[] gos = PointGroupDic[groupName];
            if (gos.Length != 0)
            {
                // The integer Random.Range excludes its maximum, so 3 points give index 0, 1 or 2.
                int r = UnityEngine.Random.Range(0, gos.Length);
                transform = gos[r].transform;
            }

            return transform;
        }


        /// <summary>
        /// 获取最近的同标签点
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="worldPositiom"></param>
        /// <returns></returns>
        public Transform GetNearestPoint(string groupName, Vector3 worldPositiom)
        {
            // The linear scan only replaces the result with a strictly closer point, so on a tie
            // the first point in the group wins. It returns null for an empty group and throws for
            // an unknown name.
            float minLength = float.MaxValue;
            Transform transform = null;
            if (PointGroupDic[groupName].Length != 0)
            {
                foreach (UnityEngine.GameObject item in PointGroupDic[groupName])
                {
                    float dis = Vector3.Distance(item.transform.position, worldPositiom);
                    if (dis < minLength)
                    {
                        minLength = dis;
                        transform = item.transform;
                    }
                }
            }

            return transform;
        }
    }
}
