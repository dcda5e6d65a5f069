/*
 * Serializable panel prefab reference, stored as a string and filtered to UIPanelBase.
 */
using Zennerix;

namespace ProjectSchoolNs.UINs
{
    [System.Serializable]
    public class UIPanelReference
    {
        [UIPrefabAsset(typeof(UIPanelBase))]
        public string Panel;
    }
}
