/*
 * An empty MonoBehaviour component with no fields or behaviour of its own.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.FrameworkExNs
{
    public class FrameworkDebugView : MonoBehaviour
    {
    }
}
