/*
 * Starts the furniture builder for an item's furniture template when the item is used, then
 * finishes the item once matching furniture is placed. InvokeFunc resolves the furniture id,
 * activates furnitureBuilderV2 with that template and attaches two handlers. Whichever of
 * OnCreateFurniture or OnEndBuild fires first detaches both. A created furniture whose id matches
 * receives the item's quality, stops the build and may consume the item.
 */
using System;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;

namespace Zennerix.GameItemSystem
{
    public class BuildFurnitureEffectV2 : GameItemFuncation
    {
        [FurnitureSelector] public long FurnitureId;
        public bool FurnitureIdByDynamicProperty;
        /// <summary>
        /// Holds the used item between InvokeFunc and OnCreateFurniture. It is not serialized, and
        /// it is cleared after a successful placement.
        /// </summary>
        [NonSerialized]
        private GameItemInstance item;

        public override void InvokeFunc(GameItemInstance item)
        {
            base.InvokeFunc(item);
            this.item = item;
            long furnitureId = FurnitureId;
            // With the flag set, the item's own "furnitureId" property takes over, and FurnitureId
            // is passed as the fallback value.
            if (FurnitureIdByDynamicProperty)
            {
                furnitureId = item.DynamicProperty.GetPorpertyValue("furnitureId", FurnitureId);
            }
            if(Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(furnitureId, out var placable)) {
                if(placable is Furniture furniture){
                    // Detaching before attaching keeps this instance to one subscription per
                    // event, even when the item is used again while a build is running.
                    GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnCreateFurniture;
                    GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;
                    GlobalToolsModule.instance.SetActiveBuilder(GlobalToolsModule.BuilderType.furnitureBuilderV2);
                    GlobalToolsModule.furnitureBuilderV2.SetData(furniture, false);
                    GlobalToolsModule.furnitureBuilderV2.StartBuild();
                    GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture += OnCreateFurniture;
                    GlobalToolsModule.furnitureBuilderV2.OnEndBuild += OnEndBuild;
                }
            }
        }

        private void OnEndBuild()
        {
            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnCreateFurniture;
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;
        }

        private void OnCreateFurniture(FurnitureInstance obj)
        {
            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnCreateFurniture;
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;
            if(obj == null || obj.furniture ==null)
            {
                return;
            }
            long furnitureId = FurnitureId ;
            if (FurnitureIdByDynamicProperty)
            {
                furnitureId = item.DynamicProperty.GetPorpertyValue("furnitureId", FurnitureId);
            }
            // A mismatch returns with the handlers already detached, so the build keeps running
            // but this item no longer follows it.
            if(obj.furniture.Id != furnitureId)
            {
                return;
            }
            if(item.DynamicProperty.TryGetPorpertyValue("quality", out float quality))
            {
                obj.quality = quality;
            }
            GlobalToolsModule.furnitureBuilderV2.StopBuild();
            if (DestoryItemOnUse)
            {
                item.DestroySelf();
            }
            item = null;
        }
    }

}
