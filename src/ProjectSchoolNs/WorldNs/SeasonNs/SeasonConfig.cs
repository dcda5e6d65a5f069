/*
 * Asset that holds the season modifier blocks, each a remark with its list of modifiers.
 */
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.SeasonNs
{
    [CreateAssetMenu(menuName = "DataTable/GamePlay/SeasonConfig")]
    public class SeasonConfig : ScriptableObject
    {
        public SeasonModifierBlock[] SeasonModifiers;
    }
}
