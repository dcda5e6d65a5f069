/*
 * Marks a point on a dispatch route; DispatchTarget.GeneratePath fills in its path index and
 * distances at runtime.
 */
using System;
using ProjectSchoolNs.DispatchNs;
using UnityEngine;

namespace Zennerix.DispatchSystem
{
    public class DispatchStepPoint : MonoBehaviour
    {
        [NonSerialized]
        public int pathPointID;

        [NonSerialized]
        public float distanceToStart;

        [NonSerialized]
        public float distanceToPrevious;
    }
}
