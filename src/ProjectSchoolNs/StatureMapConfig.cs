/*
 * Asset holding one stature configuration, created from the DataTable Character menu.
 */
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/StatureMapConfig", fileName = "StatureMapConfig")]
    public class StatureMapConfig : ScriptableObject
    {
        public BodyModifyConfig config;
    }
}
