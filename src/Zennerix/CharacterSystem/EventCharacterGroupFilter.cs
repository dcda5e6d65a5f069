/*
 * Lets a character group filter follow a moving reference. While the component is enabled, it
 * listens to the time module's five-minute event. It invokes OnShort again only when the active
 * comparer is distance-based.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.UI;
using ProjectSchoolNs.UINs;

namespace Zennerix.CharacterSystem
{
    public class EventCharacterGroupFilter : CharacterGroupFilter
    {
        void OnEnable()
        {
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.AddListener(RefreshFilter);
        }

        void OnDisable()
        {
            Module<TimeModule>.Instance.TaskSubModule.FiveMinutesEvent.RemoveListener(RefreshFilter);
        }

        private void RefreshFilter()
        {
            if (currentCompare is CharacterCompare_Distance)
            {
                OnShort?.Invoke();
            }
        }
        /// <summary>
        /// 为参考距离的筛选器传递目标
        /// </summary>
        /// <param name="target"></param>
        public void SetTarget(I_FollowableTarget target)
        {
            // Every distance comparer among the pairs gets the target, not only the active one, so
            // switching to another distance comparer later still finds a target set.
            foreach (ButtonComparePair comparePair in ComparePairs)
            {
                if(comparePair.CharacterCompare is CharacterCompare_Distance comp2)
                {
                    comp2.Target = target;
                }
            }
        }
    }
}
