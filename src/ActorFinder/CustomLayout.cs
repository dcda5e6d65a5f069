/*
 * Holds authored local points, filled from tagged child transforms of a reference object, and
 * hands them out by index.
 */
using System.Linq;
using FrameworkNs.PoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

namespace ActorFinder
{
    public class CustomLayout : ActorLayout
    {
        public List<Vector4> pointData = new List<Vector4>();
        public override Vector4 GetlocalPoint(int id)
        {
            if (pointData == null || pointData.Count == 0)
            {
                return Vector4.zero;
            }
            // An id equal to Count - 1 takes the Last branch, which yields the same value; any
            // larger id also returns the last point.
            if (id < pointData.Count - 1)
            {
                return pointData[id];
            }
            else
            {
                return pointData.Last();
            }
        }

        public void ReadFromGameObject(GameObject reference)
        {
            pointData.Clear();
            // The search includes inactive children and the reference itself. Each tagged
            // transform contributes its local position and local yaw, in hierarchy order.
            foreach (var item in reference.GetComponentsInChildren<Transform>(true))
            {
                if (item.tag == "CutsceneCharacterPoint")
                {
                    pointData.Add(Helpers.MergeV3AndFloat(item.localPosition, item.localRotation.eulerAngles.y));
                }
            }
        }
    }
}
