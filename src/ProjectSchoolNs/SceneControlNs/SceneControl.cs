/*
 * Base MonoBehaviour for scene controllers, offering an overridable, empty Awake hook.
 */
using UnityEngine;

namespace ProjectSchoolNs.SceneControlNs
{
    public class SceneControl : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }
    }
}
