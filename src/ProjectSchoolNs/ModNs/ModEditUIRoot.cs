/*
 * MonoBehaviour that only holds a Transform reference, UIRoot, assignable in the Unity inspector.
 */
using UnityEngine;

namespace ProjectSchoolNs.ModNs
{
    public class ModEditUIRoot : MonoBehaviour
    {
        public Transform UIRoot;
    }
}
