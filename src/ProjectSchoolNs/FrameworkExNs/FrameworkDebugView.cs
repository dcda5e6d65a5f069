using FrameworkNs;
using ProjectSchoolNs.CommonNs;
using UnityEngine;

namespace ProjectSchoolNs.FrameworkExNs
{
    public class FrameworkDebugView : MonoBehaviour
    {
    }
}
