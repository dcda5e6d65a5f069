/*
 * An empty MonoBehaviour component with no fields or behavior.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public class FPSDebugger : MonoBehaviour
    {
    }
}
