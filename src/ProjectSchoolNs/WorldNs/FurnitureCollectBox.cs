/*
 * A FurnitureIdGroup asset that also carries a FurnitureStyle and an ignoreGroupOnBuildPage flag;
 * it holds data only.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/FurnitureCollectBox", fileName = "FurnitureCollectBox", order = 0)]
    public class FurnitureCollectBox : FurnitureIdGroup
    {
        public FurnitureStyle style;

        public bool ignoreGroupOnBuildPage;
    }
}
