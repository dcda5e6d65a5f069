/*
 * Other-forces asset type that differs only by using the PublicForcesInspector UI name.
 */
using UnityEngine;

namespace ProjectSchoolNs.OtherForcesNs
{
    [CreateAssetMenu(fileName = "PublicForces", menuName = "DataTable/GamePlay/OtherForces/PublicForces")]
    public class PublicForces : OtherForces
    {
        public override string InspectorUIName => "PublicForcesInspector";
    }
}
