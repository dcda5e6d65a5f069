/*
 * Keeps a target GameObject active only while the current time, taken as UTC plus eight hours,
 * lies between StartTime and EndTime. It rechecks on enable and every frame. The two GameTimePoint
 * values are stored through Unity serialization as DateTime ticks.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using UnityEngine;
    using FrameworkNs;
    using TimeNs;

    public class TimeActivator : MonoBehaviour, ISerializationCallbackReceiver
    {
        [SerializeField]
        [HideInInspector]
        private long startTimeTicks;
        /// <summary>
        /// Not serialized directly; it is saved and restored through startTimeTicks.
        /// </summary>
        public GameTimePoint StartTime { get; set; }

        [SerializeField]
        [HideInInspector]
        private long endTimeTicks;
        public GameTimePoint EndTime { get; set; }

        [SerializeField]
        private GameObject target;

        public void OnBeforeSerialize()
        {
            // Unity calls this before saving, so the ticks always reflect the current properties.
            startTimeTicks = StartTime.ToDateTime().Ticks;
            endTimeTicks = EndTime.ToDateTime().Ticks;
        }

        public void OnAfterDeserialize()
        {
            // Rebuilds the time points from the stored ticks after Unity loads the fields.
            StartTime = new GameTimePoint(startTimeTicks);
            EndTime = new GameTimePoint(endTimeTicks);
        }

        private void OnEnable()
        {
            RefreshState();
        }

        private void OnDisable()
        {
            // Disabling this component always hides the target, whatever the time.
            target.SetActive(false);
        }

        private void Update()
        {
            RefreshState();
        }

        private void RefreshState()
        {
            var beforeState = target.activeSelf;

            var startTime = StartTime.ToDateTime();
            var endTime = EndTime.ToDateTime();
            // Both bounds are inclusive, and they are compared with this shifted UTC clock.
            var nowTime = System.DateTime.UtcNow.AddHours(8);

            var state = nowTime >= startTime && nowTime <= endTime;

            // SetActive is called only when the state actually changes.
            if (beforeState != state)
            {
                target.SetActive(state);
            }
        }
    }
}
