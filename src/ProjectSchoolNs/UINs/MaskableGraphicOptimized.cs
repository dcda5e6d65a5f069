/*
 * Optionally drops repeated dirty marks on a graphic within one canvas update. With UseVertsDirty
 * or UseMaterialDirty on, only the first dirty call is passed to the base class. Later calls are
 * ignored until a PreRender rebuild clears the flags. Inactive graphics ignore dirty calls
 * entirely.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class MaskableGraphicOptimized : MaskableGraphic
    {
        public bool UseVertsDirty = false;
        public bool UseMaterialDirty = false;

        protected bool internalVertsDirty = false;
        protected bool internalMaterialDirty = false;

        public override void SetVerticesDirty()
        {
            if (!IsActive())
            {
                return;
            }

            // With the option off, every call reaches the base class, but the internal flag is
            // still set.
            if (UseVertsDirty && internalVertsDirty)
                return;
            base.SetVerticesDirty();
            internalVertsDirty = true;
        }

        public override void SetMaterialDirty()
        {
            if (!IsActive())
            {
                return;
            }

            if (UseMaterialDirty && internalMaterialDirty)
                return;
            base.SetMaterialDirty();
            internalMaterialDirty = true;
        }

        public override void Rebuild(CanvasUpdate update)
        {
            base.Rebuild(update);

            // A missing or culled renderer returns before the reset, so the flags stay set and
            // later dirty calls keep being suppressed.
            if (canvasRenderer == null || canvasRenderer.cull)
                return;

            if (update == CanvasUpdate.PreRender)
            {
                internalVertsDirty = false;
                internalMaterialDirty = false;
            }
        }
    }
}
