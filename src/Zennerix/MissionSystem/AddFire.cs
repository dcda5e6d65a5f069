/*
 * Sets fire to every piece of furniture found within a range of a position, after switching on the
 * fire module, with each fire at the configured intensity.
 */
using System.Collections.Generic;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class AddFire : PositionEventEffect
    {
        /// <summary>
        /// Static, so one list is shared by every AddFire instance; it is cleared at the start of
        /// each Invoke and refilled by the search, so no new list is built per call.
        /// </summary>
        private static List<ProjectSchoolNs.WorldNs.FurnitureInstance> list = new List<ProjectSchoolNs.WorldNs.FurnitureInstance>(128);
        
        public float fireIntensity = 1;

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
            Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.FireModule.enabled = true;

            list.Clear();
            Module<ProjectSchoolNs.WorldNs.MapModule>.Instance.MapFurnitureSubModule.FindAllFurnitureByPos(position, list,null, range);
            foreach(var furniture in list)
            {
                Module<ProjectSchoolNs.DisasterNs.DisasterModule>.Instance.FireModule.AddFire(furniture,fireIntensity,false,false,false);
            }

        }
    }
}
