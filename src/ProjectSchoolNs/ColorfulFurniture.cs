/*
 * Furniture behaviour with a tint color that is saved as an RGBA hex string, restored on load and
 * reapplied on init. SetColor writes the color into a MaterialPropertyBlock on one submesh of the
 * renderer.
 */
using FrameworkNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class ColorfulFurniture : FurnitureBehaviour
    {
        [SerializeField]
        private float overwrideAlpha = 1;
        public Color currentColor;
        [SerializeField]
        private MeshRenderer renderer;
        [SerializeField]
        private string ppt;
        [SerializeField]
        private int subMeshIndex;
        private MaterialPropertyBlock block;

        private void SetDefult()
        {
            renderer = gameObject.GetComponent<MeshRenderer>();
            ppt = "_TintColor";
        }

        public override System.Type GetUIWidget()
        {
            return typeof(ColorfulFurnitureWidgetUI);
        }

        public override void LoadPO(string str)
        {
            base.LoadPO(str);
            if (!string.IsNullOrEmpty(str))
            {
                // SavePO writes the hex without a leading '#', so it is added back before parsing.
                ColorUtility.TryParseHtmlString("#" + str, out currentColor);
                SetColor(currentColor);
            }
        }

        public override string SavePO()
        {
            return ColorUtility.ToHtmlStringRGBA(currentColor);
        }

        protected override void OnInit()
        {
            base.OnInit();
            SetColor(currentColor);
        }

        public void SetColor(Color color)
        {
            // Without a renderer the color is not stored either, so SavePO keeps the old value.
            if (renderer == null)
            {
                Debug.Log("ColorfulFurniture_" + gameObject.name + "没有配置renderer");
                return;
            }
            currentColor = color;
            // Alpha is always replaced by overwrideAlpha, so a loaded alpha has no effect.
            currentColor.a = overwrideAlpha;
            if (block == null)
            {
                block = new MaterialPropertyBlock();
            }
            block.SetColor(ppt, currentColor);
            renderer.SetPropertyBlock(block, subMeshIndex);
        }
    }
}
