/*
 * Builds one FloorManager per map level, tracks the viewed floor and view mode, and keeps shader
 * globals, the grid, the camera height and per-floor visibility in step with them. When the map
 * size is set, it takes a dynamic asset provider, builds or reuses the ground quad, and recreates
 * all floors and the underground object. It then refreshes the view, and after map load it selects
 * floor 0. Ground layout pixel edits are written straight to the floor textures and uploaded in a
 * batch during OnUpdate. Listeners learn of floor and mode changes through events.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.UINs;
using Zennerix;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class FloorViewSubModule : MapSubModule, IUpdatable
    {
        private Mesh groundMesh;
        public int CurrentFloor { get; private set; }
        private DynamicAssetNs.IDynamicAssetProvider dynamicAssetProvider;
        public float WallCut;
        private FloorManager[] floorManagers;
        public GameObject underground;
        public float undergroundGroundHeight => underground.transform.position.y;
        /// <summary>
        /// Textures with pending SetPixel writes, kept as a set so each is uploaded once per update
        /// however many cells changed.
        /// </summary>
        private HashSet<Texture2D> updateQueue = new HashSet<Texture2D>();
        public const float undergroundInvisibleHeight = -2f;
        public const float undergroundSpeed = 10f;
        public MapViewMode currentViewMode = MapViewMode.PerFloor;

        public event System.Action OnUpFloor;
        private static readonly int CurrentViewFloor = Shader.PropertyToID("CurrentViewFloor");
        public FloorManager[] FloorManagers => floorManagers;
        /// <summary>
        /// There is no range check here; floorIndex must be within 0 to count - 1.
        /// </summary>
        public FloorManager GetFloorManager(int floorIndex) => floorManagers[floorIndex];

        public void SetMapViewMode(MapViewMode mode)
        {
            currentViewMode = mode;
            RefreshView();
            OnViewModeChangeDelegate?.Invoke(currentViewMode);
        }

        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();
            SetCurrentFloor(0);
        }

        /// <summary>
        /// Writes one cell's color; the GPU copy only changes when OnUpdate next calls Apply.
        /// </summary>
        public void SetGroundLayout(int floorIndex, int x, int y, Color color)
        {
            var floor = floorManagers[floorIndex];
            floor.GroundLayout.SetPixel(x, y, color);
            updateQueue.Add(floor.GroundLayout);
        }

        /// <summary>
        /// Re-applies the view and raises the floor event without changing the floor.
        /// </summary>
        public void RefrenshFloorView()
        {
            RefreshView();
            OnCurrentFloorChangeDelegate?.Invoke(CurrentFloor);
        }

        public Vector3 ClampPosition(Vector3 position)
        {
            // Heights run from 0 to the floor count times 2.5 * sqrt 2; with 3 floors the top is
            // about 10.61.
            position.y = Mathf.Clamp(position.y, 0, (floorManagers.Length) * 2.5f * Mathf.Sqrt(2));
            return position;
        }

        public bool SetCurrentFloor(int floor, bool immediate = true)
        {
            // An out-of-range index or the same floor returns false and raises nothing; for
            // example, with 3 floors, 3 and -1 are refused.
            if (floor >= 0 && floor <= floorManagers.Length - 1 && CurrentFloor != floor)
            {
                // OnUpFloor fires only when moving to a higher floor, before CurrentFloor changes.
                if (floor > CurrentFloor)
                {
                    OnUpFloor?.Invoke();
                }

                CurrentFloor = floor;
                RefreshView(immediate);
                OnCurrentFloorChangeDelegate?.Invoke(CurrentFloor);
                return true;
            }

            return false;
        }


        public void OnUpdate(float dt)
        {
            if (updateQueue.Count <= 0) return;
            foreach (var item in updateQueue)
            {
                // Skips textures that were destroyed after being queued, such as those from
                // rebuilt floors.
                if (item)
                {
                    item.Apply();
                }
            }

            updateQueue.Clear();
        }

        private void RefreshView(bool immediate = true)
        {
            var mainControl = Module<CameraModule>.Instance.MainControl;
            // Without a camera or grid, the method returns before touching shaders or visibility,
            // so floor visibility stays as it was.
            if (!mainControl?.Camera) return;

            var gridTransform = Owner.GridSubModule.GridTransform;

            if (gridTransform == null)
            {
                return;
            }

            // GlobalView writes a fixed 100 to the CurrentViewFloor shader global in place of the
            // current floor index.
            if (currentViewMode == MapViewMode.GlobalView)
            {
                Shader.SetGlobalFloat(CurrentViewFloor, 100);
            }
            else
            {
                Shader.SetGlobalFloat(CurrentViewFloor, CurrentFloor);
            }

            // The grid and the camera center both move to the current floor's height, 2.5 * sqrt 2
            // per level, so floor 2 gives about 7.07.
            if (gridTransform)
                gridTransform.position = Vector3.up * (CurrentFloor * 2.5f * Mathf.Sqrt(2));

            var cameraCenter = mainControl.CameraCenter.position;
            cameraCenter.y = CurrentFloor * 2.5f * Mathf.Sqrt(2);
            // The second argument is the inverse of immediate.
            mainControl.MoveTo(cameraCenter, immediate == false);
            if (currentViewMode == MapViewMode.GlobalView)
            {
                foreach (var floor in floorManagers)
                {
                    floor.ShowWall();
                    floor.ShowGround();
                    floor.ShowFurniture();
                }
            }
            else if (currentViewMode == MapViewMode.PerFloor)
            {
                // The current floor and every floor below it are shown; each floor above is
                // hidden.
                foreach (var floor in floorManagers)
                {
                    if (floor.FloorIndex == CurrentFloor)
                    {
                        floor.ShowWall();
                        floor.ShowGround();
                        floor.ShowFurniture();
                    }
                    else if (floor.FloorIndex < CurrentFloor)
                    {
                        floor.ShowWall();
                        floor.ShowGround();
                        floor.ShowFurniture();
                    }
                    else
                    {
                        floor.HideWall();
                        floor.HideGround();
                        floor.HideFurniture();
                    }
                }

                // Runs after the Show calls, so the wall submodule's current display mode is
                // applied again on top of the fully shown walls.
                Owner.WallSubModule.SetWallDisplayMode(Owner.WallSubModule.CurrentType);
            }
        }


        /// <summary>
        /// Builds one quad covering the whole map, from -0.5 to size - 0.5 on each axis, so cell
        /// centres sit on integer coordinates. UVs span 0 to 1, so each layout texture pixel maps
        /// to one cell. The triangles wind clockwise seen from above, so the face points up.
        /// </summary>
        Mesh GroundMeshGen(Vector2Int size)
        {
            var verticals = new Vector3[4];
            verticals[0] = new Vector3(0 - 0.5f, 0, 0 - 0.5f);
            verticals[1] = new Vector3(size.x - 0.5f, 0, 0 - 0.5f);
            verticals[2] = new Vector3(0 - 0.5f, 0, size.y - 0.5f);
            verticals[3] = new Vector3(size.x - 0.5f, 0, size.y - 0.5f);
            var normals = new Vector3[]
            {
                Vector3.up,
                Vector3.up,
                Vector3.up,
                Vector3.up
            };
            var uvs = new Vector2[]
            {
                new Vector2(0, 0),
                new Vector2(1, 0),
                new Vector2(0, 1),
                new Vector2(1, 1)
            };
            var mesh =  dynamicAssetProvider.NewMesh();
            mesh.vertices = verticals;
            mesh.triangles = new int[] { 2, 1, 0, 2, 3, 1 };
            mesh.normals = normals;
            mesh.uv = uvs;
            mesh.RecalculateBounds();

            return mesh;
        }

        /// <summary>
        /// Destroys any previous floors, then creates mapSize.y floors, each starting with the same
        /// layout color in every cell.
        /// </summary>
        private void GenFloor(Vector3Int mapSize)
        {
            if (floorManagers != null)
            {
                foreach (var item in floorManagers)
                {
                    GameObject.DestroyImmediate(item.gameObject);
                }
            }

            var initColors = new Color[mapSize.x * mapSize.z];
            var initColor = new Color(0, 0, 1, 0);
            for (int i = 0; i < initColors.Length; i++)
            {
                initColors[i] = initColor;
            }

            floorManagers = new FloorManager[mapSize.y];
            var floorSize = new Vector2Int(mapSize.x, mapSize.z);
            // Each floor sits 2.5 units higher in local space under the map root, is named F1, F2
            // and so on, and shares the one ground mesh. Its material and layout texture are
            // registered with the dynamic asset provider.
            for (int i = 0; i < mapSize.y; i++)
            {
                var floorGameObj = ObjectTable.GetGameObjectDataInstance("floorPrefab", Owner.MapRootTrans, false);
                floorGameObj.transform.localPosition = new Vector3(0, i * 2.5f, 0);
                var floor = floorManagers[i] = floorGameObj.GetComponent<FloorManager>();
                floor.Init(i, "F" + (i + 1).ToString());
                floor.InitGroundLayout(floorSize, groundMesh, initColors);
                dynamicAssetProvider.Register(floor.GroundMat);
                dynamicAssetProvider.Register(floor.GroundLayout);
            }

            // The underground object is rebuilt with the map. It is placed one level below, given
            // the ground mesh and a navmesh surface sized to the map in world units, baked at
            // once, and then its renderer is hidden.
            if (underground != null)
            {
                GameObject.DestroyImmediate(underground);
            }

            underground = ObjectTable.GetGameObjectDataInstance("Underground", Owner.MapRootTrans, false);
            underground.transform.localPosition = new Vector3(0, -2.5f, 0);
            underground.GetComponent<MeshFilter>().sharedMesh = groundMesh;
            var surface = underground.GetComponent<UnityEngine.AI.NavMeshSurface>();
            surface.size = new Vector3(mapSize.x * Mathf.Sqrt(2), surface.size.y, mapSize.z * Mathf.Sqrt(2));
            surface.center = new Vector3(surface.size.x * 0.5f, 0, surface.size.z * 0.5f);
            surface.BuildNavMesh();
            underground.GetComponent<MeshRenderer>().enabled = false;
        }

        public void ShowFloorTips()
        {
            // Shows the current floor number counting from 1.
            Singleton<UIManager>.Instance.ShowTips(FrameworkNs.Framework.I18nMgr.GetFormartText("当前楼层：X", "当前楼层：{0}",
                CurrentFloor + 1));
        }

        protected override void OnUnload()
        {
            // Returns the provider and drops any pending texture uploads.
            Singleton<DynamicAssetNs.DynamicAssetManager>.Instance.RecycleDynamicAssetProvider(
                ref dynamicAssetProvider);
            updateQueue.Clear();
            base.OnUnload();
        }

        protected override void OnInitMapSize(Vector3Int mapSize)
        {
            base.OnInitMapSize(mapSize);
            // The provider is taken once and kept across map size changes until OnUnload.
            if (dynamicAssetProvider == null)
            {
                dynamicAssetProvider =
                    Singleton<DynamicAssetNs.DynamicAssetManager>.Instance.TakeDynamicAssetProvider(8);
            }

            // Order matters here: floors use the ground mesh, and the view refresh needs the
            // floors.
            GenGroundMesh(mapSize);
            GenFloor(mapSize);
            RefrenshFloorView();
        }

        /// <summary>
        /// The reuse check compares bounds with (mapSize.x, 0, mapSize.z); a quad from
        /// GroundMeshGen has exactly that size, spanning -0.5 to size - 0.5.
        /// </summary>
        private void GenGroundMesh(Vector3Int mapSize)
        {
            // The mesh is reused while the map size stays the same, and rebuilt when it changes.
            if (groundMesh != null && groundMesh.bounds.size == new Vector3(mapSize.x, 0, mapSize.z)) return;
            groundMesh = GroundMeshGen(new Vector2Int(mapSize.x, mapSize.z));
        }

        public delegate void CurrentFloorChanged(int currentFloor);

        public event CurrentFloorChanged OnCurrentFloorChangeDelegate;

        public delegate void ViewModeChanged(MapViewMode currentViewMode);


        public event ViewModeChanged OnViewModeChangeDelegate;
    }
}
