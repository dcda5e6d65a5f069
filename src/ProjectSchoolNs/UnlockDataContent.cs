/*
 * A serializable bundle of content ids, one array per kind, that is unlocked or relocked as a
 * unit. UnlockContent walks each non-null array in a fixed order and hands every id to the module
 * for that kind, passing redPoint and the optional source along. RelockContent walks the same
 * arrays in the same order and calls the matching relock method, without a source. Null or empty
 * arrays do nothing. Items, furniture and procedure structures are looked up first, and an id that
 * does not resolve is skipped in both directions.
 */
using System;
using FrameworkNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map.Object;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Serializable]
    public class UnlockDataContent
    {
        /// <summary>
        /// Ids of single furniture templates, looked up through the map furniture sub-module before
        /// unlocking.
        /// </summary>
        [FurnitureSelector]
        public long[] UnlockPlaceable;
        /// <summary>
        /// Groups of furniture ids that also record which source unlocked them.
        /// </summary>
        public FurnitureIdGroup[] UnlockPlaceableGroup;
        [CourseSelector]
        public long[] UnlockSubject;
        [OrganizationSelector]
        public long[] UnlockOrganizationIds;
        public CharacterCustomPropertyType[] CharacterCustomPropertyTypes;
        [BuildingStyleSelecter]
        public int[] UnlockBuildingStyle;
        public int[] UnlockGround;
        public int[] UnlockWall;
        [CharacterPartSelecter(PartMask.all)]
        public long[] UnlockCharacterPart;
        [CharacterSuitSelecter]
        public long[] UnlockCharacterPartGroup;
        [procedureStructureSelector]
        public long[] UnlockProcedureStructure;
        /// <summary>
        /// Only ids whose item has isManagerFunction set are unlocked or relocked.
        /// </summary>
        [ItemSelector]
        public long[] UnlockManagementCore;
        /// <summary>
        /// Only ids whose item is marked saleable are unlocked or relocked.
        /// </summary>
        [ItemSelector]
        public long[] UnlockSaleameItem;
        
        /// <summary>
        /// SerializeReference lets each element be a different GameFunctionUnlocker subclass,
        /// serialized with its own fields.
        /// </summary>
        [SerializeReference]
        public GameFunctionUnlocker[] UnlockFunctions;

        /// <summary>
        /// sources defaults to null; DLCConfig passes itself, so the modules receive where the
        /// content came from. With every array null the call does nothing.
        /// </summary>
        public void UnlockContent(bool redPoint , I_GameContentSources sources = null)
        {
            if (UnlockSubject != null)
            {
                foreach (var item in UnlockSubject)
                {
                    LessonModule.Instance.UnlockCourse(item, redPoint, sources);
                }
            }
            if (UnlockCharacterPart != null)
            {
                for (int i = 0; i < UnlockCharacterPart.Length; i++)
                {
                    ClothModule.Instance.UnlockPart(UnlockCharacterPart[i], sources);
                }
            }
            if (UnlockCharacterPartGroup != null)
            {
                for (int i = 0; i < UnlockCharacterPartGroup.Length; i++)
                {
                    ClothModule.Instance.UnlockGroup(UnlockCharacterPartGroup[i], sources);
                }
            }
            if (UnlockManagementCore != null)
            {
                for (int i = 0; i < UnlockManagementCore.Length; i++)
                {
                    // The lookup's return value is ignored. The check on item skips an unknown id,
                    // and the flag check skips items of the wrong kind.
                    GameItemModule.Instance.TryGetGameItemById(UnlockManagementCore[i], out var item);
                    if (item && item.isManagerFunction)
                    {
                        GameItemModule.Instance.UnlockItem(item, sources);
                    }
                }
            }
            if (UnlockSaleameItem != null)
            {
                for (int i = 0; i < UnlockSaleameItem.Length; i++)
                {
                    GameItemModule.Instance.TryGetGameItemById(UnlockSaleameItem[i], out var item);
                    if (item && item.saleable)
                    {
                        GameItemModule.Instance.UnlockItem(item, sources);
                    }
                }
            }
            if (UnlockPlaceable != null)
            {
                for (int i = 0; i < UnlockPlaceable.Length; i++)
                {
                    long unlockPlaceable = UnlockPlaceable[i];
                    MapModule.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(unlockPlaceable, out var furniture);
                    if (furniture)
                    {
                        // redPoint and sources pass through unchanged, as in most calls below.
                        SchoolModule.Instance.UnlockFurniture(furniture as Furniture, redPoint, sources);
                    }
                }
            }
            if (UnlockProcedureStructure != null)
            {
                for (int i = 0; i < UnlockProcedureStructure.Length; i++)
                {
                    long o = UnlockProcedureStructure[i];
                    MapModule.Instance.ProcedureStructureSubModule.TryGetStyle(o, out var f);
                    if (f)
                    {
                        // The resolved style's id is passed, not the raw array value.
                        SchoolModule.Instance.UnlockProcedureStructure(f.id, redPoint,sources);
                    }
                }
            }
            if (UnlockPlaceableGroup != null && UnlockPlaceableGroup.Length > 0)
            {
                foreach (FurnitureIdGroup placeableGroup in UnlockPlaceableGroup)
                {
                    // Only the first unlock records its source on the group, and RelockContent
                    // clears it again. Assigning through the foreach variable compiles only
                    // because FurnitureIdGroup is a reference type, so the change lands on the
                    // array element.
                    if (placeableGroup.sources == null)
                    {
                        placeableGroup.sources = sources;
                    }
                    foreach (long furnituteId in placeableGroup.Ids)
                    {
                        MapModule.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnituteId, out var furniture);
                        // A template that does not resolve is skipped. The furniture is unlocked
                        // with this call's sources argument, not the source stored on the group.
                        if (furniture != null && furniture && furniture)
                        {
                            SchoolModule.Instance.UnlockFurniture(furniture as Furniture, redPoint,sources);
                        }
                    }
                }
            }
            if (UnlockOrganizationIds != null)
            {
                for (int i = 0; i < UnlockOrganizationIds.Length; i++)
                {
                    long id = UnlockOrganizationIds[i];
                    OrganizationModule.Instance.UnlockOrganization(id, redPoint, sources);
                }
            }
			if (CharacterCustomPropertyTypes != null)
			{
				for (int i = 0; i < CharacterCustomPropertyTypes.Length; i++)
				{
					var property = CharacterCustomPropertyTypes[i];
					// Property types take neither redPoint nor a source.
					CharacterModule.Instance.UnlockCharacterPropertyType(property);
				}
			}
            if (UnlockBuildingStyle != null)
            {
                for (int i = 0; i < UnlockBuildingStyle.Length; i++)
                {
                    var style = UnlockBuildingStyle[i];
                    // The second argument is the literal true, matched by the same literal in
                    // RelockBuildingStyle below.
                    SchoolModule.Instance.UnlockBuildingStyle(style, true, redPoint, sources);
                }
            }
            if (UnlockWall != null)
            {
                for (int i = 0; i < UnlockWall.Length; i++)
                {
                    var wall = UnlockWall[i];
                    SchoolModule.Instance.UnlockWall(wall, redPoint, sources);
                }
            }
            if (UnlockGround != null)
            {
                for (int i = 0; i < UnlockGround.Length; i++)
                {
                    var ground = UnlockGround[i];
                    SchoolModule.Instance.UnlockGround(ground, redPoint, sources);
                }
            }
            if (UnlockFunctions != null)
            {
                foreach (GameFunctionUnlocker unlocker in UnlockFunctions)
                {
                    // Function unlockers are called with no redPoint or source.
                    unlocker.Unlock();
                }
            }
        }
        /// <summary>
        /// Mirrors UnlockContent array by array, with the same null checks, item flag filters and
        /// order, but no redPoint or source. It calls the relock method for every listed id even if
        /// that bundle was never unlocked.
        /// </summary>
        public void RelockContent()
        {
            if (UnlockSubject != null)
            {
                foreach (var item in UnlockSubject)
                {
                    LessonModule.Instance.RelockCourse(item);
                }
            }
            if (UnlockCharacterPart != null)
            {
                for (int i = 0; i < UnlockCharacterPart.Length; i++)
                {
                    ClothModule.Instance.RelockPart(UnlockCharacterPart[i]);
                }
            }
            if (UnlockCharacterPartGroup != null)
            {
                for (int i = 0; i < UnlockCharacterPartGroup.Length; i++)
                {
                    ClothModule.Instance.RelockGroup(UnlockCharacterPartGroup[i]);
                }
            }
            if (UnlockManagementCore != null)
            {
                for (int i = 0; i < UnlockManagementCore.Length; i++)
                {
                    GameItemModule.Instance.TryGetGameItemById(UnlockManagementCore[i], out var item);
                    if (item && item.isManagerFunction)
                    {
                        GameItemModule.Instance.RelockItem(item);
                    }
                }
            }
            if (UnlockSaleameItem != null)
            {
                for (int i = 0; i < UnlockSaleameItem.Length; i++)
                {
                    GameItemModule.Instance.TryGetGameItemById(UnlockSaleameItem[i], out var item);
                    if (item && item.saleable)
                    {
                        GameItemModule.Instance.RelockItem(item);
                    }
                }
            }
            if (UnlockPlaceable != null)
            {
                for (int i = 0; i < UnlockPlaceable.Length; i++)
                {
                    long unlockPlaceable = UnlockPlaceable[i];
                    MapModule.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(unlockPlaceable, out var furniture);
                    if (furniture)
                    {
                        // Single furniture is relocked through LockFurniture, with no cast to
                        // Furniture as in the unlock path.
                        SchoolModule.Instance.LockFurniture(furniture);
                    }
                }
            }
            
            
            if (UnlockProcedureStructure != null)
            {
                for (int i = 0; i < UnlockProcedureStructure.Length; i++)
                {
                    long o = UnlockProcedureStructure[i];
                    MapModule.Instance.ProcedureStructureSubModule.TryGetStyle(o, out var f);
                    if (f)
                    {
                        SchoolModule.Instance.RelockProcedureStructure(f.id);
                    }
                }
            }
            if (UnlockPlaceableGroup != null && UnlockPlaceableGroup.Length > 0)
            {
                foreach (FurnitureIdGroup placeableGroup in UnlockPlaceableGroup)
                {
                    // Clearing the group's source lets the next UnlockContent record whatever
                    // source unlocks it then.
                    placeableGroup.sources = null;
                    foreach (long furnituteId in placeableGroup.Ids)
                    {
                        // Here the lookup's bool result decides, rather than a check on the
                        // template as in the single-furniture block.
                        if (MapModule.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnituteId, out var furniture))
                        {
                            SchoolModule.Instance.LockFurniture(furniture);
                        }
                    }
                }
            }
            if (UnlockOrganizationIds != null)
            {
                for (int i = 0; i < UnlockOrganizationIds.Length; i++)
                {
                    long id = UnlockOrganizationIds[i];
                    OrganizationModule.Instance.RelockOrganization(id);
                }
            }
			if (CharacterCustomPropertyTypes != null)
			{
				for (int i = 0; i < CharacterCustomPropertyTypes.Length; i++)
				{
					var property = CharacterCustomPropertyTypes[i];
					CharacterModule.Instance.RelockCharacterPropertyType(property);
				}
			}
            if (UnlockBuildingStyle != null)
            {
                for (int i = 0; i < UnlockBuildingStyle.Length; i++)
                {
                    var style = UnlockBuildingStyle[i];
                    // Same literal true as in the unlock call.
                    SchoolModule.Instance.RelockBuildingStyle(style, true);
                }
            }
            if (UnlockWall != null)
            {
                for (int i = 0; i < UnlockWall.Length; i++)
                {
                    var wall = UnlockWall[i];
                    SchoolModule.Instance.RelockWall(wall);
                }
            }
            if (UnlockGround != null)
            {
                for (int i = 0; i < UnlockGround.Length; i++)
                {
                    var ground = UnlockGround[i];
                    SchoolModule.Instance.RelockGround(ground);
                }
            }
            if (UnlockFunctions != null)
            {
                foreach (GameFunctionUnlocker unlocker in UnlockFunctions)
                {
                    // Calls Lock on each unlocker, pairing with the Unlock calls in UnlockContent.
                    unlocker.Lock();
                }
            }
        }
    }
}
