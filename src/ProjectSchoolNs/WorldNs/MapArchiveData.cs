/*
 * Archive record, saved under the World.MapData identity, that carries the map's Map_PO data.
 */
using System;
using FrameworkNs.ArchiveNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using XNode;

namespace ProjectSchoolNs.WorldNs
{
    [Serializable]
    [ArchiveDataIdentity("World.MapData")]
    public class MapArchiveData : ArchiveData
    {
        public Map_PO MapPO;
    }
}
