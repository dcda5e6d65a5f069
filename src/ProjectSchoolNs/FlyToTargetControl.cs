/*
 * Spawns a FlyToTarget from a prefab under Root for each source object. FlyToBagButton flies a
 * copy of the object, while FlyToBagButtonNoInstance flies the object itself.
 */
using Zennerix;
using System;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine;
using UnityExtensions;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    [Serializable]
    public class FlyToTargetControl
    {
        public Transform Root;
        public FlyToTarget FlyToTargetPrefab;
        public FlyToTargetControl() { }

        public FlyToTargetControl(Transform parent,FlyToTarget flyToTargetPrefab)
        {
            this.Root = parent;
            this.FlyToTargetPrefab = flyToTargetPrefab;
        }
        
        public void FlyToBagButton( GameObject sourceGo)
        {
            if (sourceGo == null)
            {
                return;
            }
            
            // A fresh instance is made and activated on each call, so separate flights run on
            // separate objects.
            FlyToTarget ft = GameObject.Instantiate(FlyToTargetPrefab,Root);
            ft.gameObject.SetActive(true);
            ft.Set(sourceGo);
        }
        public void FlyToBagButtonNoInstance( GameObject sourceGo)
        {
            if (sourceGo == null)
            {
                return;
            }
            
            // This instance destroys itself, together with the source, when its tween arrives.
            FlyToTarget ft = GameObject.Instantiate(FlyToTargetPrefab,Root);
            ft.gameObject.SetActive(true);
            ft.SetNoInstance(sourceGo);
        }
    }
}
