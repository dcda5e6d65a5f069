/*
 * Keeps a per-cell layout texture in step with a grid of ground ids so a ground material can
 * sample it as "_Layout". On Awake, InltLayout gives the renderer its own material copy and
 * creates a point-filtered texture sized to the data. It also pushes the rock and noise settings
 * and maps the mesh bounds onto the texture. RefereshLayoutTexture then writes every cell and
 * uploads it once. Season changes rerun the refresh through a subscription made in Awake and
 * dropped in OnDestroy, where the material copies and texture are destroyed too. ExecuteInEditMode
 * makes this run in the editor as well.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.Map.Object;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    [ExecuteInEditMode]
    public class SceneGroundPart : MonoBehaviour
    {
        /// <summary>
        /// Ground ids per cell. When null, no layout texture is created and refreshes do nothing.
        /// </summary>
        public SceneGroundPartData data;
        /// <summary>
        /// Created and owned by InltLayout, with the same width and height as data.dataSize.
        /// </summary>
        private Texture2D          layout;
        public GroundDataTable     groundData;
        
        public    MeshRenderer rander;
        public    Material     matTemplete;
        [Tooltip("岩石密度")]
        public float RockNoiseScale = 10f;
        [Tooltip("岩石密度")]
        public float RockNoiseIntensity = -0.06f;
        [Tooltip("贴图网格密度")]
        public Vector2 GridTexScale = new Vector2(1.0f,1.0f);
        [Tooltip("岩石密度")]
        public float RockTilling = 0.1f;
        [Tooltip("岩石密度")]
        public float GroundNoiseScale = 4f;
        [Tooltip("岩石密度")]
        public float GroundNoiseSize = 0.01f;
        /// <summary>
        /// Materials this component created, kept so they can be destroyed. InltLayout leaves at
        /// most one entry.
        /// </summary>
        List<Material> materialsCaches =new List<Material>();
        [Tooltip("岩石贴图")]
        public TextureAssets rockTex;
        public Bounds      mapBound;
        /// <summary>
        /// Reads the renderer's local bounds and sets the "_Layout" scale and offset from them.
        /// With extents.x 10 and center.x 2, the scale is 1/10/2 = 0.05, or one texture span per 20
        /// units, and the offset is 10 - 2 = 8.
        /// </summary>
        public void GetBound()
        {
            rander.ResetBounds();
            mapBound = rander.localBounds;
            rander.sharedMaterial.SetTextureScale("_Layout", new Vector2(1.0f/mapBound.extents.x/2.0f,1.0f/mapBound.extents.z/2.0f));
            rander.sharedMaterial.SetTextureOffset("_Layout", new Vector2(mapBound.extents.x-mapBound.center.x,mapBound.extents.z-mapBound.center.z));
        }
        
        /// <summary>
        /// Writes one cell to both the id grid and the layout, but does not call Apply, so the GPU
        /// copy changes only on a later Apply such as RefereshLayoutTexture.
        /// </summary>
        private void SetMapData(int id, Vector3Int pos)
        {
            // Positions outside the texture are ignored. The z coordinate is used as the row.
            if (pos.x < 0 || pos.z < 0 || pos.x >= layout.width || pos.z >= layout.height)
            {
                return;
            }

            data.SetPixel(pos.x, pos.z, id);
            Ground ground = groundData.GetGround(id);
            Color  co     = GetGroundAgency(ground, pos);
            layout.SetPixel(pos.x, pos.z, co);
        }
        
        private void SetMaterialConfig()
        {
            rander.sharedMaterial.SetTexture("_RockTex",rockTex.baseMAP);
            rander.sharedMaterial.SetTexture("_RockTex_S",rockTex.baseMAP);
            rander.sharedMaterial.SetVector("_GirdTexScale",GridTexScale);
            rander.sharedMaterial.SetFloat("_RockTilling",RockTilling);
            rander.sharedMaterial.SetFloat("_RockNoiseIntensity",RockNoiseIntensity);
            rander.sharedMaterial.SetFloat("_RockNoiseScale",RockNoiseScale);
            rander.sharedMaterial.SetFloat("_GroundNoiseScale",GroundNoiseScale);
            rander.sharedMaterial.SetFloat("_GroundNoiseSize",GroundNoiseSize);
        }

        /// <summary>
        /// Encodes one cell as a colour: red and blue hold the sprite cell coordinates, green the
        /// ground's Blend, and alpha the unscaled time cut to an integer (12.7 seconds gives 12).
        /// </summary>
        Color GetGroundAgency(Ground ground, Vector3Int Pos)
        {
            int spriteID = GroundGenerativeRule.GetSpriteID(ground, Pos);
            var spriteCell  = Vector2Int.zero;
            // Seasonal art is used only for non-Tile rules with useSeason set while a MapModule
            // exists. Tile grounds always use ground.sprite.
            if (ground.rule != GroundGenRuleEnum.Tile && ground.useSeason && Module<MapModule>.Instance != null)
            {
                // A season outside these four cases leaves the sprite cell at zero.
                switch (Module<MapModule>.Instance.SeasonModule.CurrentSeason)
                {
                    case Season.Spring:
                        spriteCell = ground.Season1[spriteID];
                        break;
                    case Season.Summer:
                        spriteCell = ground.Season2[spriteID];
                        break;
                    case Season.Autumn:
                        spriteCell = ground.Season3[spriteID];
                        break;
                    case Season.Winter:
                        spriteCell = ground.Season4[spriteID];
                        break;
                }
            }
            else
            {
                spriteCell = ground.sprite[spriteID];
            }
            

            return new Color(spriteCell.x, ground.Blend, spriteCell.y,(int)Time.unscaledTime);
        }

        private void Awake()
        {
            // InltLayout must run first, because it creates the texture that the refresh fills.
            InltLayout();
            RefereshLayoutTexture();
            if (Module<MapModule>.Instance != null)
            {
                // Removing before adding keeps a repeated Awake, as can happen in edit mode, from
                // subscribing twice.
                Module<MapModule>.Instance.SeasonModule.OnSeasonChanged -= OnSeasonChanged;
                Module<MapModule>.Instance.SeasonModule.OnSeasonChanged += OnSeasonChanged;
            }
        }

        void OnDestroy()
        {
            foreach (var mat in materialsCaches)
            {
                if (mat)
                {
                    // DestroyImmediate with allowDestroyingAssets true works both in edit mode and
                    // in play mode.
                    DestroyImmediate(mat,true);
                }
            }
            if (layout)
            {
                DestroyImmediate(layout,true);
            }

            layout = null;
            if (Module<MapModule>.Instance != null)
            {
                Module<MapModule>.Instance.SeasonModule.OnSeasonChanged -= OnSeasonChanged;
            }
        }

        private void OnSeasonChanged(Season currentSeason)
        {
            RefereshLayoutTexture();
        }

        /// <summary>
        /// Rebuilds every cell from the stored ground ids so season art is updated; Apply uploads
        /// the finished texture to the GPU once, after all writes. A part without data has no
        /// layout, and nothing is refreshed.
        /// </summary>
        public void RefereshLayoutTexture()
        {
            if (data == null || !layout)
            {
                return;
            }

            // The loop runs over the data size, which matches the layout size because the texture
            // was created from it.
            for (int i = 0; i < data.dataSize.x; i++)
            {
                for (int j = 0; j < data.dataSize.y; j++)
                {
                    Ground ground = groundData.GetGround(data.GetPixel(i, j));
                    Color  co     = GetGroundAgency(ground, new Vector3Int(i, 0, j));
                    layout.SetPixel(i, j, co);
                }
            }

            layout.Apply();
        }

        private void InltLayout()
        {
            if (rander == null)
            {
                rander = this.GetComponent<MeshRenderer>();
            }
            // Falls back to the GroundPartMat template in Resources when none is assigned.
            if ( matTemplete == null)
            {
                matTemplete   = Resources.Load<Material>("ArtAssets/Materials/GroundPartMat");
            }

            // Destroys copies from an earlier call before making a new one, so repeated calls do
            // not pile up materials.
            foreach (var mat in materialsCaches)
            {
                if (mat)
                {
                    DestroyImmediate(mat,true);
                }
            }
            materialsCaches.Clear();
            var material = new Material(matTemplete);
            rander.sharedMaterial =material;
            materialsCaches.Add(material);
            // With no data the material is still replaced, but no layout is built, so
            // RefereshLayoutTexture afterwards does nothing.
            if (data == null)
            {
                return;
            }

            // An existing texture is destroyed before replacement so it is not left behind.
            if (layout)
            {
                DestroyImmediate(layout, true);
            }

            layout        = null;
            // Point filtering makes each cell read its own value without blending into neighbours.
            layout        = new Texture2D(data.dataSize.x, data.dataSize.y, TextureFormat.ARGB32, false)
                            {
                                filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Repeat
                            };
            rander.sharedMaterial.SetTexture("_Layout", layout);
            // Material settings and the bounds mapping are applied only after the texture exists,
            // and only when data is present.
            SetMaterialConfig();
            
            GetBound();
        }
    }
}
