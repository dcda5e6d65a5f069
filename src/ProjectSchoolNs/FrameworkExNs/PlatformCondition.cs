/*
 * A condition that passes when running on the configured RuntimePlatform, or when not on it if Not
 * is set. It subscribes to nothing, so Init and Dispose are empty and Check has to be polled.
 */
using System;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;

namespace ProjectSchoolNs.FrameworkExNs
{
    [Serializable]
    public class PlatformCondition : FrameworkNs.SimpleConditionHandler.ICondition
    {
        public bool Not;

        public RuntimePlatform Platform;

        public void Init(Action notifyCompleted)
        {
        }

        public void Dispose()
        {
        }

        public bool Check()
        {
            if (Not) {
                return !PlatformUtil.IsPlatform(Platform);
            }
            
            return PlatformUtil.IsPlatform(Platform);
        }
    }
}
