/*
 * Keeps 2D physics in step with moved objects: any instance whose transform changed sets a shared
 * static flag, and LateUpdate syncs Physics2D once per frame, also in edit mode.
 */
using FrameworkNs;
using UnityEngine;



namespace ProjectSchoolNs
{

    [ExecuteInEditMode]
    public class SceneUIRay : MonoBehaviour
    {
        static DirtyFlag flag = new DirtyFlag();

        void LateUpdate()
        {
            if (flag.IsDirty)
            {
                Physics2D.SyncTransforms();
                flag.Wash();
            }
        }

        void Update()
        {
            if (transform.hasChanged)
            {
                flag.SetDirty();
            }
        }
    }
}
