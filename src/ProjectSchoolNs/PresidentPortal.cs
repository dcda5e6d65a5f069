/*
 * Component holding a single Transform reference named target.
 */
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class PresidentPortal :MonoBehaviour
    {
        public Transform target;
    }
}
