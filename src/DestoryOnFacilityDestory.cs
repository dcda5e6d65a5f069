/*
 * Destroys its own GameObject in the first frame in which the map no longer holds a facility whose
 * id is converted from FacilityGuid.
 */
using UnityEngine;
using FrameworkNs;
using CydaLin;
using ProjectSchoolNs.WorldNs;
using FrameworkNs.UtilitiesNs;

public class DestoryOnFacilityDestory : MonoBehaviour {
    public string FacilityGuid;

    // Update is called once per frame
    void Update() {
        long facilityId = Utilities.ConvertGuid2Int64(FacilityGuid);

        if(!Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacility(facilityId, out MapFacility _)) {
            Destroy(gameObject);
        }
    }
}
