/*
 * Adds a furniture light's intensity to the map block under it while the light is on. The
 * intensity is removed again when the light is switched off, moved or destroyed. Setting IsOpen
 * drives SetupRenderPipelinePreviewLight, and the isAdded flag pairs each add with one subtraction
 * so the block never counts the light twice.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;


namespace ProjectSchoolNs
{
    /// <summary>
    /// 家具的光源
    /// </summary>
    public class FurnitrueLight : FurnitureBehaviour
    {
        /// <summary>
        /// Writing _isOpen directly skips the block update that the IsOpen setter performs.
        /// </summary>
        public bool _isOpen;
        [ColorUsage(false, true)] public Color lightIntensity;

        public bool IsOpen
        {
            set
            {
                _isOpen = value;

                SetupRenderPipelinePreviewLight(_isOpen);
            }
            get => _isOpen;
        }

        /// <summary>
        /// 判断这一次添加或删除光源靠谱不靠谱
        /// </summary>
        private bool isAdded = false;


        protected override void OnInit()
        {
            base.OnInit();

            if (IsOpen)
            {
                SetupRenderPipelinePreviewLight(true);
            }
        }

        public void SetOpen(bool IsOpen)
        {
            this.IsOpen = IsOpen;
        }

        public override void OnFurnitureBeforeMove()
        {
            base.OnFurnitureBeforeMove();
            // Before a move, the light's contribution is taken from the old block, and
            // OnFurnitureAfterMove adds it to the block at the new position.
            if (IsOpen)
            {
                SetupRenderPipelinePreviewLight(false);
            }
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            if (IsOpen)
            {
                SetupRenderPipelinePreviewLight(true);
            }
        }

        private void OnDestroy()
        {
            SetupRenderPipelinePreviewLight(false);
        }

        private void SetupRenderPipelinePreviewLight(bool add)
        {
            if (add)
            {
                if (isAdded)
                {
                    return;
                }

                var block = Module<MapModule>.Instance.GetBlock(
                    TiledMapTransfrom.WorldPosToGridPosToInt3(transform.position)
                );
                // If there is no block at this grid cell, isAdded stays false, so the next add
                // call tries again.
                if (block == null) return;
                block.ModifyLightIntensity(1f * lightIntensity);
                isAdded = true;
            }

            else
            {
                if (!isAdded)
                {
                    return;
                }

                var block = Module<MapModule>.Instance.GetBlock(
                    TiledMapTransfrom.WorldPosToGridPosToInt3(transform.position)
                );
                if (block == null) return;
                // Subtracting the same lightIntensity undoes the earlier add. The block is found
                // from the current position, so removal has to happen while the furniture is still
                // on the block it was added to.
                block.ModifyLightIntensity(-1f * lightIntensity);
                isAdded = false;
            }
        }
    }
}
