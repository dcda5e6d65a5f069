/*
 * Config asset naming the prefab that UserReportManager instantiates for user reporting.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.UserReportNs
{
    [CreateAssetMenu(fileName = "UserReportConfig", menuName = "DataTable/UserReportConfig")]
    public class UserReportConfig : ScriptableObject, IConfig
    {
        public GameObject Prefab;
    }
}
