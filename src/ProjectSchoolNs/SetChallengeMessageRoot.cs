/*
 * On Start, registers this object's RectTransform with the UI manager as the root for challenge
 * messages.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class SetChallengeMessageRoot : MonoBehaviour
    {
        private void Start()
        {
            Singleton<UIManager>.Instance.DynamicUIRoot.ChallengeMessageRoot = transform as RectTransform;
        }
    }
}
