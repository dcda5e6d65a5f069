/*
 * Holds the scene references for one outside-the-map prefab (nav mesh surface, camera bounds,
 * blocks, student source, parking roads) and, on Start, publishes its local student source to the
 * global student sources module.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.Extension;
using ProjectSchoolNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.OutsideBlock;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityEngine.AI;

namespace Zennerix.Map
{
    public class MapOutSide : MonoBehaviour
    {
        public NavMeshSurface navMeshSurface;

        public CameraBounds bound;

        public List<OutsideBlock> blocks;
        
        public Transform graduationPhoto;

        public OutsideStudentSource localStudentSource;

        public CutsceneAndMissionPoint point;

        public bool UseAutoFindRoad;
        public FourDirAxis[] parkableRoads;
        public float[] parkingEntranceOffsets;

        #region COLLECT

        private void CollectBlocks()
        {
            blocks = new List<OutsideBlock>(gameObject.GetComponentsInChildren<OutsideBlock>());
        }

        #endregion

        private void Start()
        {
            // If no source is assigned, only an error is logged and the module keeps whatever
            // source it had before.
            if (localStudentSource)
            {
                Module<StudentSourcesModule>.Instance.localStudentSource = localStudentSource.source;
            }
            else
            {
                Debug.LogError("没有本地生源点", this);
            }
        }
    }
}
