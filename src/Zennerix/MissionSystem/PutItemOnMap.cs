/*
 * Position effect used through an item: it removes the item from the school bag and places it on
 * the map at the position. The item is optionally snapped to the nav mesh within a distance of 10
 * and given a random yaw, then offset. Plain Invoke does nothing.
 */
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using System;
using UnityEngine;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class PutItemOnMap : PositionEventEffect
    {
        public bool PutOnNavMesh;
        public bool randomRot = true;

        public Vector3 offset;

        public bool IsMissionItem;

        public override void Invoke(Vector3 position, float range)
        {
        }

        public override void InvokeFromItem(Vector3 position, float range, ProjectSchoolNs.GameItemInstance useItem)
        {
            Module<SchoolBagModule>.Instance.RemoveItem(useItem);
            useItem.position = position;
            if(PutOnNavMesh && Module<MapModule>.Instance.NavMeshSubModule.SamplePosition(useItem.position,out Vector3 result, 10))
            {
                useItem.position = result;
            }
            if (randomRot)
            {
                useItem.rotationY = UnityEngine.Random.Range(0f, 360f);
            }
            // The offset is added after the nav mesh snap, so the final point can lie off the
            // mesh.
            useItem.position += offset;
            useItem.NeedSave = true;
            useItem.IsMissionItem = IsMissionItem;
            useItem.isVisable = true;

        }
    }
}
