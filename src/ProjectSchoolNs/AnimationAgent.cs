/*
 * Unity component that only stores a public integer state, which starts at zero.
 */
using UnityEngine;
namespace ProjectSchoolNs
{
    public class AnimationAgent : MonoBehaviour
    {
        public int state = 0;
    }
}
