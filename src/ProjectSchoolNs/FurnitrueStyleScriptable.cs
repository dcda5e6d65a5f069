/*
 * Defines a furniture style asset as an ordered list of style elements, and each element is
 * applied to a FurnitureStyleModifyer using one selected int. SetStyle pairs elements[i] with
 * selection[i]. Material texture and mesh elements treat that int as an index into their arrays,
 * while color elements treat it as a packed ARGB32 color. Selection elements share a list selector
 * UI, and color elements use a color selector UI.
 */
using System;
using Zennerix;
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs
{
    [Serializable]
    [CreateAssetMenu(menuName = "DataTable/MapData/Furniture/FurnitureStyle", fileName = "FurnitureStyle")]
    public class FurnitureStyle : ScriptableObject
    {
        [FrameworkNs.UniqueId]
        public long Id;
        [SerializeReference]
        public FurnitureStyleElement[] elements;
        public int[] defualtSelection;
        
        [NonSerialized]
        public int[] tempSelection; 

        public void SetStyle(FurnitureStyleModifyer modifyer, int[] selection)
        {
            // A selection shorter than elements is replaced by all zeros, so each element gets
            // index 0, or packed value 0 for colors, instead of reading past the array end.
            if (selection.Length < elements.Length)
            {
                selection = new int[elements.Length];
            }

            for (int i = 0; i < elements.Length; i++)
            {
                elements[i].SetStyle(modifyer, selection[i]);
            }
        }
    }

    [Serializable]
    [I18nText]
    public abstract class FurnitureStyleElement
    {
        public I18nText EmelemntName;
        
        /// <summary>
        /// index is this element's entry from the style's selection array.
        /// </summary>
        public abstract void SetStyle(FurnitureStyleModifyer modifyer, int index);
        
        public abstract FurnitureStyleElementUI GetSelectUI();
    }

    [Serializable]
    public abstract class SelectionElement : FurnitureStyleElement
    {
        public abstract Sprite GetIcon(int index);
        
        public abstract int GetCount();

        public override FurnitureStyleElementUI GetSelectUI()
        {
            return ObjectTable.GetUIDataInstanceComponment<FurnitureStyleElementUI>("FurnitureStyleSelector", UILayer.MiddleUI);
        }
    }

    [Serializable]
    public class MaterialTex : SelectionElement
    {
        public int Rendererindex;
        public bool AllRenderer;
        public int matIndex;
        public string pptName;
        public Texture[] tex;
        public Sprite[] sprite;
        
        [NonSerialized]
        private MaterialPropertyBlock[] block;
        
        public override Sprite GetIcon(int index)
        {
            return sprite[index];
        }

        public override int GetCount()
        {
            return tex.Length;
        }

        public override void SetStyle(FurnitureStyleModifyer modifyer, int index)
        {
            // Property blocks are built once per element on first use, one per texture, each
            // holding its texture under the pptName property. Later changes to tex are not
            // reflected in the cached blocks.
            if (block == null)
            {
                block = new MaterialPropertyBlock[tex.Length];
                for (int i = 0; i < tex.Length; i++)
                {
                    block[i] = new MaterialPropertyBlock();
                    block[i].SetTexture(pptName,tex[i]);
                }
            }

            if (AllRenderer)
            {
                foreach (var VARIABLE in modifyer.renderer)
                {
                    // An index at or beyond the number of textures is ignored and leaves the
                    // renderers unchanged.
                    if (index < block.Length)
                    {
                        VARIABLE.SetPropertyBlock(block[index],matIndex);
                    }
                }
            }
            else
            {
                int mindex = matIndex;
                if (index < block.Length)
                {
                    // subMeshremap redirects material slots. For example, the entry (2,0) with
                    // matIndex 2 sends the block to slot 0, and the first matching entry wins.
                    if (modifyer.subMeshremap != null && modifyer.subMeshremap.Length > 0)
                    {
                        foreach (var sr in modifyer.subMeshremap)
                        {
                            if (sr.x == matIndex)
                            {
                                mindex = sr.y;
                                break;
                            }
                        }
                    }
                    modifyer.renderer[Rendererindex].SetPropertyBlock(block[index],mindex);
                }
            }
        }
    }
    
    [Serializable]
    public class MeshDifferenceStyle : SelectionElement
    {
        public int Filterindex;
        public Mesh[] mesh;
        public Sprite[] sprite;

        public override Sprite GetIcon(int index)
        {
            return sprite[index];
        }

        public override int GetCount()
        {
            return mesh.Length;
        }


        public override void SetStyle(FurnitureStyleModifyer modifyer, int index)
        {
            modifyer.filter[Filterindex].sharedMesh = mesh[index];
        }
    }

    [Serializable]
    public class ColorfulStyle : FurnitureStyleElement
    {
        public int colorIndex;
        public Color defultColor;
        
        /// <summary>
        /// 由于color 会和float精度问题所以转换成 int的argb
        /// </summary>
        private int testColor(Color color)
        {
            return (int)color.ToARGB32();
        }
        
        public override void SetStyle(FurnitureStyleModifyer modifyer, int index)
        {
            // Nothing happens when the modifier has no color component at colorIndex.
            if (modifyer.furnitureColor != null && modifyer.furnitureColor.Length > colorIndex && modifyer.furnitureColor[colorIndex] != null)
            {
                // Here the selection int is not an index: it is cast to an unsigned packed ARGB32
                // color, so -1, for example, becomes 0xFFFFFFFF.
                var nowcolor = ColorUtilities.FromARGB32((uint) index);
                modifyer.furnitureColor[colorIndex].SetColor(nowcolor);
            }
        }


        public override FurnitureStyleElementUI GetSelectUI()
        {
            return ObjectTable.GetUIDataInstanceComponment<FurnitureStyleElementUI>("FurnitureColorSelector", UILayer.MiddleUI);
        }
    }
}
