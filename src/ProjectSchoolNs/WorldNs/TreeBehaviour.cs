/*
 * Gives a tree a random yaw on init, then grows its uniform scale with game time from GrowRange.x
 * to GrowRange.y as GrowProgress moves from 0 to 1.
 */
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class TreeBehaviour : FurnitureBehaviour
    {
        public float GrowProgress;
        public float GrowSpeed;
        public Vector2 GrowRange;

        protected override void OnInit()
        {
            base.OnInit();
            transform.rotation = Quaternion.Euler(transform.eulerAngles.x, Random.Range(0, 360), transform.eulerAngles.z);
        }

        private void Update()
        {
            // Once progress reaches 1, the scale is no longer touched.
            if (GrowProgress >= 1) return;

            GrowProgress += GrowSpeed * Module<TimeModule>.Instance.GameDeltaTime;
            // The clamp keeps a large time step from pushing the scale past GrowRange.y.
            GrowProgress = Mathf.Clamp01(GrowProgress);
            transform.localScale = Vector3.one * Mathf.Lerp(GrowRange.x, GrowRange.y, GrowProgress);
        }
    }
}
