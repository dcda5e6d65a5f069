/*
 * Lists the configured challenge definitions as a Unity asset. SerializeReference lets the list
 * keep each concrete ChallengeBase subclass.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.ChallengeNs
{
    [CreateAssetMenu(menuName = "DataTable/GamePlay/ChallengeConfig")]
    public class ChallengeConfig : ScriptableObject, IConfig
    {
        [SerializeReference] public List<ChallengeBase> Challenges;
    }
}
