/*
 * ScriptableObject asset that holds a CurveRandomList pool of Unity Objects; GetRandomOne picks
 * from it using the school module's SmoothLv, or 0 when there is no SchoolModule instance.
 */
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(fileName = "Random Object Config", menuName = "DataTable/Tools/Random Object Config")]
    public class RandomObjectConfig : SerializedScriptableObject
    {
        [HideInInspector]
        public RandomNameConfig config;
        public CurveRandomList<Object> pool = new CurveRandomList<Object>();

        public Object GetRandomOne()
        {
            return pool.GetRandomOne(Module<SchoolModule>.Instance?.SmoothLv ?? 0);
        }
    }
}
