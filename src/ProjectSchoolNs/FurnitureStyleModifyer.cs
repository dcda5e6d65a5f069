/*
 * Holds the renderers, mesh filters and color components that a furniture style acts on, and
 * reapplies the furniture's saved style selection. The style comes from the furniture box that the
 * map module links to this furniture's id, and the selection comes from the furniture's own
 * styleSelection. Refresh applies the style once both exist. OnInit calls Refresh after filling in
 * missing renderer and filter arrays.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using Framework = FrameworkNs.Framework;

namespace ProjectSchoolNs
{
    public class FurnitureStyleModifyer : FurnitureBehaviour
    {
        public MeshRenderer[] renderer;
        public MeshFilter[] filter;
        public ColorfulFurniture[] furnitureColor;
        public Vector2Int[] subMeshremap;
        
        public FurnitureCollectBox box
        {
            get
            {
                FurnitureCollectBox _value;
                Module<MapModule>.Instance.MapFurnitureSubModule.furnitureBoxLink.TryGetValue(CurrentFurniture.furniture.Id,out _value);
                return _value;
            }
        }
        
        /// <summary>
        /// This is null when no box is linked to this furniture's id, and Refresh then does
        /// nothing.
        /// </summary>
        public FurnitureStyle currentStyle => box != null ? box.style : null;

        public int[] currentSelect => CurrentFurniture.styleSelection;

        private void AutoCollect()
        {
            renderer = transform.GetComponentsInChildren<MeshRenderer>();
            filter = transform.GetComponentsInChildren<MeshFilter>();
            furnitureColor = transform.GetComponentsInChildren<ColorfulFurniture>();
        }
        
        protected override void OnInit()
        {
            base.OnInit();

            // Only null arrays are filled here, so an assigned empty array is kept. furnitureColor
            // is left as assigned, unlike in AutoCollect.
            if (renderer == null)
            {
                renderer = transform.GetComponentsInChildren<MeshRenderer>();
            }

            if (filter == null)
            {
                filter = transform.GetComponentsInChildren<MeshFilter>();
            }
            Refresh();
        }

        public void Refresh()
        {
            if (renderer != null && currentStyle != null && currentSelect != null)
            {
                currentStyle.SetStyle(this, currentSelect);
            }
        }
    }
}
