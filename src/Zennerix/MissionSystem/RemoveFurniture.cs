/*
 * Mission action that deletes from the map every furniture instance the furniture submodule
 * returns for the template's Id; the list comes from the out parameter, and the lookup's return
 * value is not checked.
 */
using System.Collections.Generic;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;

namespace Zennerix.MissionSystem
{
    public class RemoveFurniture : MissionActionNode
    {
        public Furniture furniture;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var list = new List<FurnitureInstance>();
            Module<MapModule>.Instance.MapFurnitureSubModule.TryGetBestFurnitureByTempleteID(furniture.Id, out list);
            foreach (var item in list)
            {
                Module<MapModule>.Instance.MapFurnitureSubModule.DeleteFurniture(item);
            }
        }
    }
}
