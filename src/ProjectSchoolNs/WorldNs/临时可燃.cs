/*
 * Makes a piece of furniture that, while game time runs, may set itself on fire at fixed intervals
 * with a chance that depends on the season. The elapsed-time counter is saved and restored, so the
 * interval carries across loads.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    /// <summary>
    /// 临时的有概率点火的家具
    /// </summary>
    public class 临时可燃 : FurnitureBehaviour
    {
        public float snap;
        public float fireintensity;
        float progress;


        public float[] bySeason;


        void Update()
        {
            if (Module<TimeModule>.Instance.IsRest) return;

            progress += Module<TimeModule>.Instance.GameDeltaTime;
            if (progress > snap)
            {
                progress = 0;
                // bySeason is indexed by the current season's integer value, so it needs one entry
                // per season. For example, with snap at 10 and an entry of 0.2, an ignition roll
                // with a 20% chance happens about every 10 units of game time.
                if (UnityEngine.Random.Range(0f, 1f) < bySeason[(int)Module<MapModule>.Instance.SeasonModule.CurrentSeason])
                {
                    Module<DisasterModule>.Instance.FireModule.AddFire(CurrentFurniture, fireintensity);
                }
            }
        }

        public override string SavePO()
        {
            return progress.ToString();
        }

        public override void LoadPO(string str)
        {
            if (!(float.TryParse(str, out progress)))
                progress = 0;
        }
    }
}
