/*
 * Indexes areas by InstanceId for lookup by id. Registering an id again replaces the earlier
 * entry, removing an unknown id does nothing, id 0 always returns null, and unloading empties the
 * table.
 */
using System.Collections.Generic;
using FrameworkNs;
using JetBrains.Annotations;

namespace ProjectSchoolNs.WorldNs
{
    [SubModuleOf(typeof(MapModule)), UsedImplicitly]
    public class AreaSubModule : MapSubModule
    {
        private Dictionary<long, Area> areaDic = new();

        protected override void OnUnload()
        {
            areaDic.Clear();
            base.OnUnload();
        }

        public void RegisterArea(Area area)
        {
            areaDic[area.InstanceId] = area;
        }

        public void UnregisterArea(Area area)
        {
            areaDic.Remove(area.InstanceId);
        }

        public Area GetArea(long areaGuid)
        {
            if (areaGuid == 0) return null;
            return areaDic.GetValueOrDefault(areaGuid);
        }
    }
}
