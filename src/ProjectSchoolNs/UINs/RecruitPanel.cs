/*
 * Panel component whose only member is an empty OnEnable handler.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class RecruitPanel:MonoBehaviour
    {
        void OnEnable()
        {
        }
    }
}
