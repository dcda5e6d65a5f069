/*
 * A display handler that only toggles one GameObject. The target is active when the holder's
 * GetRedPointCount(0) is above zero, and inactive for a null holder or a zero count. Without a
 * target it does nothing.
 */
using System;
using FrameworkNs.RedPointNs;
using UnityEngine;

namespace ProjectSchoolNs.RedPointNs
{
    [Serializable]
    public class RedPointHasNumberDisplayHandler : IRedPointDisplayHandler
    {
        [SerializeField] private GameObject target;

        public void UpdateState(IRedPointHolder redPointHolder)
        {
            if (redPointHolder == null) {
                UpdateState(0);
                return;
            }
            UpdateState(redPointHolder.GetRedPointCount(0));
        }

        public void UpdateState(int count)
        {
            if (!target) {
                return;
            }
            target.SetActive(count > 0);
        }
    }
}
