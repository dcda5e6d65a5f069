/*
 * Lowers the intensity of fires near a position. Fires are searched within twice the given range,
 * with 0.5 as the third search argument, and each one loses the configured intensity.
 */
using System.Collections.Generic;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class PutFire : PositionEventEffect
    {
        private static List<ProjectSchoolNs.WorldNs.FurnitureInstance> list = new List<ProjectSchoolNs.WorldNs.FurnitureInstance>();

        public float intensity;

        public override string getEventMessage()
        {
            return ToString();
        }

        public override string getEventIcon
        {
            get
            {
                return "DefaultEventIcon";
            }
        }

        public override void Invoke(UnityEngine.Vector3 position, float range)
        {
            list.Clear();
            // With range 3, the radius passed to FindFire is 6.
            var fire = Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.FireModule.FindFire(position, range * 2, 0.5f);
            foreach (var f in fire)
            {
                f.fireIntensity -= intensity;
            }
        }
    }
}
