/*
 * Sets up and controls one map floor: its ground material and layout texture, its navmesh bounds,
 * and the visibility of its wall, ground and furniture groups. Init must run before
 * InitGroundLayout, because Init creates the material instance that the layout texture is bound
 * to. The navmesh surface is sized to the map. On build, it asks the wall, procedural structure
 * and furniture submodules to add their sources for this floor index.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using UnityEngine;
using UnityEngine.Events;

namespace ProjectSchoolNs.WorldNs
{
    public class FloorManager : MonoBehaviour
    {
        static readonly int Layout = Shader.PropertyToID("_Layout");
        private Texture2D groundLayout;

        private string floorName;
        private int floorIndex;
        [SerializeField] MeshFilter groundMeshFilter;
        [SerializeField] MeshRenderer groundMeshRenderer;
        public Material GroundMat => groundMat;
        public MeshRenderer GroundMeshRenderer => groundMeshRenderer;
        Material groundMat;
        [SerializeField] GameObject furnitureGroup;
        [System.Obsolete] [SerializeField] GameObject wallGroup;
        [SerializeField] GameObject groundGroup;
        [SerializeField] GameObject grass;
        [SerializeField] UnityEngine.AI.NavMeshSurface navmesh;

        public GameObject FurnitureGroup => furnitureGroup;

        [System.Obsolete] public GameObject WallGroup => wallGroup;
        public GameObject GroundGroup => groundGroup;
        public GameObject Grass => grass;

        public UnityEngine.AI.NavMeshSurface Navmesh => navmesh;

        public int FloorIndex => floorIndex;
        public Texture2D GroundLayout => groundLayout;

        public void Init(int floorIndex, string floorName)
        {
            this.floorIndex = floorIndex;
            this.floorName = floorName;
            InitializationMaterial();

            // Only floor 0 shows the ground mesh, and InitGroundLayout likewise assigns the mesh
            // only for floor 0.
            groundMeshFilter.gameObject.SetActive(floorIndex == 0);

            // Map cells are scaled by sqrt 2 in world units, and the bounds start half a cell
            // before the origin. For MapSize.x 10, width is about 14.14 and center x is 7.07 -
            // 0.71 = 6.36.
            var sqrt2 = Mathf.Sqrt(2f);
            var width = Module<MapModule>.Instance.MapSize.x * sqrt2;
            var depth = Module<MapModule>.Instance.MapSize.z * sqrt2;
            var halfCell = sqrt2 * 0.5f;
            navmesh.size = new Vector3(width, 4f, depth);
            navmesh.center = new Vector3(width * 0.5f - halfCell, 0, depth * 0.5f - halfCell);
            navmesh.OnPostProcessingBuildSourse += OnPostProcessingBuildSource;
        }

        private void OnPostProcessingBuildSource(List<UnityEngine.AI.NavMeshBuildSource> sources)
        {
            Module<MapModule>.Instance.WallSubModule.UpdateNavMesh(sources, floorIndex);
            Module<MapModule>.Instance.ProcedureStructureSubModule.UpdateNavMesh(sources, floorIndex);
            Module<MapModule>.Instance.MapFurnitureSubModule.UpdateNavmesh(sources, floorIndex);
        }


        public void InitGroundLayout(Vector2Int size, Mesh groundMesh, Color[] groundColors)
        {
            if (floorIndex == 0)
            {
                groundMeshFilter.sharedMesh = groundMesh;
            }

            // Re-initialising replaces the old texture, destroying it first so it does not linger.
            if (groundLayout != null)
            {
                DestroyImmediate(groundLayout);
            }

            // One pixel per cell and no mipmaps; groundColors must hold exactly size.x * size.y
            // entries for SetPixels.
            groundLayout = new Texture2D(size.x, size.y,
                TextureFormat.RGBA32, false, false);
            groundLayout.wrapMode = TextureWrapMode.Repeat;
            // Point filtering keeps each cell's color exact instead of blending it with its
            // neighbours.
            groundLayout.filterMode = FilterMode.Point;
            groundLayout.SetPixels(groundColors);
            groundLayout.Apply();
            groundMat.SetTexture(Layout,groundLayout);
        }

        private void InitializationMaterial()
        {
            // A copy of the shared material, so the layout texture set later affects only this
            // floor.
            groundMat = Instantiate(FrameworkNs.Singleton<AssetNs.GameAssetManager>.Instance
                .ObjectTable.GetMaterialData("GroudTiledMat"));
            groundMat.SetTexture("_BaseMap", MapGroundDisplaySubModule.groundTextureArrary);
            groundMat.SetTexture("_Smoothness", MapGroundDisplaySubModule.groundTextureArrary_S);
            groundMeshRenderer.sharedMaterial = groundMat;
        }

        public void HideWall()
        {
            wallGroup.SetActive(false);
        }

        public void ShowWall()
        {
            wallGroup.SetActive(true);
        }

        public void HideFurniture()
        {
            furnitureGroup.SetActive(false);
        }

        public void ShowFurniture()
        {
            furnitureGroup.SetActive(true);
        }

        /// <summary>
        /// Hiding the ground disables the renderer as well as the group object.
        /// </summary>
        public void HideGround()
        {
            groundMeshRenderer.enabled = false;
            groundGroup.SetActive(false);
        }

        public void ShowGround()
        {
            groundMeshRenderer.enabled = true;
            groundGroup.SetActive(true);
        }
    }
}
