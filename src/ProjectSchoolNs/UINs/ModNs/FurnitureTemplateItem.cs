/*
 * Wraps one furniture for the selection grid with a highlight flag, and matches search text
 * against its name without regard to case.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.UINs.ModNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class FurnitureTemplateItem : ISearchFilterable
    {
        public Furniture Furniture;
        public bool IsSelect;

        public bool IsMatch(string searchString)
        {
            // A null name counts as empty, and an empty search string matches every item.
            return (Furniture.GetFurnitureName()??"").Contains(searchString, StringComparison.OrdinalIgnoreCase);
        }
    }
}
