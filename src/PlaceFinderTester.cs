/*
 * Each frame, finds the Place at this object's grid cell and shows it in the inspector field.
 */
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Sirenix.OdinInspector;
using UnityEngine;
using PlaceFinderTools;
using PlaceFinderTools;

public class PlaceFinderTester : SerializedMonoBehaviour
{
    public FindPlaceByMapData Finder;
    public Place place;

    private void Update()
    {
        place = Finder.Find(TiledMapTransfrom.WorldPosToGridPosToVector3Int(transform.position));
    }
}
