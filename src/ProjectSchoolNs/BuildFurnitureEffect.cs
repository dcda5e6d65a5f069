/*
 * Lets an item place a furniture piece through the shared furniture builder. Using it stores the
 * item, configures and starts the builder, then listens for the builder's creation and end events.
 * The first creation or the end of the build drops both listeners. Only a created piece of the
 * configured furniture stops the builder and may consume the item. One effect object tracks one
 * pending item at a time, so a second use overwrites the stored item.
 */
using System;


using Zennerix.GameItemSystem;

using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 构建一个家具功能
    /// </summary>
    public class BuildFurnitureEffect : GameItemFuncation
    {
        public Furniture furniture;

        /// <summary>
        /// Kept out of serialization so the pending item exists only while a build is running.
        /// </summary>
        [NonSerialized] private GameItemInstance item;
        
        public override void InvokeFunc(GameItemInstance item)
        {
            base.InvokeFunc(item);
            this.item = item;

            // Removing the handlers first keeps repeated uses from stacking duplicate handlers.
            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnCreateFurniture;
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;

            GlobalToolsModule.furnitureBuilderV2.SetData(furniture, false);
            GlobalToolsModule.furnitureBuilderV2.StartBuild();

            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture += OnCreateFurniture;
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild += OnEndBuild;
        }

        private void OnEndBuild()
        {
            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnCreateFurniture;
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;
        }

        private void OnCreateFurniture(FurnitureInstance obj)
        {
            // Listening stops on any creation, so a piece of another furniture also ends the wait,
            // and the item is not consumed.
            GlobalToolsModule.furnitureBuilderV2.OnCreateFurniture -= OnCreateFurniture;
            GlobalToolsModule.furnitureBuilderV2.OnEndBuild -= OnEndBuild;
            
            if(obj == null || obj.furniture == null) return;
            if (obj.furniture != furniture) return;
            GlobalToolsModule.furnitureBuilderV2.StopBuild();
            if(DestoryItemOnUse) item.DestroySelf();
            this.item = null;
        }
    }
}
