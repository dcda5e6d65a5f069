/*
 * Draws grass as one indirect instanced mesh over the ground-level blocks whose ground id equals
 * grassID. OnInitMapSize sizes the per-cell arrays and GPU buffers to mapX*mapZ, OnLoad picks the
 * mesh and material and subscribes UpdateBuffers to ground changes, and OnLoadMapCompleted fills
 * the buffers once. UpdateBuffers rebuilds the position list and writes its count into the
 * indirect arguments, and each late update draws that list unless vegetation quality turns grass
 * off or the map is hidden. grassIndexes and grass keep the current grass cells and their
 * positions between partial updates.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.Map;
using ProjectSchoolNs.SettingNs;
using static ProjectSchoolNs.SettingNs.GraphicSettings;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class GrassSubModule : MapSubModule, ILateUpdatable
    {
        private int mapX;
        private int mapZ;
        private ComputeBuffer argsBuffer;
        private ComputeBuffer positionBuffer;
        /// <summary>
        /// These are the indirect draw arguments: index count, instance count, start index and base
        /// vertex, with the fifth entry left at 0.
        /// </summary>
        private uint[] args = new uint[5];
        public bool showGrass = true;
        public bool mapisDisplay = true;
        public int grassID = 2;
        public float size = 2;
        private bool changed;
        public Mesh mesh;
        public Material instanceMaterial;

        private List<Vector4> grassBuffer;
        /// <summary>
        /// Indexes of the cells that currently carry grass, kept between partial updates.
        /// </summary>
        private HashSet<int> grassIndexes;
        /// <summary>
        /// The jittered world position of each cell, with the grass size in w, indexed by GetIndex.
        /// </summary>
        private Vector4[] grass;

        protected override void OnLoad()
        {
            base.OnLoad();
            GrassSubModuleConfig config = Owner.GetConfig<GrassSubModuleConfig>();
            mesh = config.mesh;
            instanceMaterial = Module<GameModeModule>.Instance.MapConfig.mapStyle.GrassMat;
            if (instanceMaterial == null)
            {
                instanceMaterial = config.instanceMaterial;
            }
            Owner.MapGroundDisplaySubModule.OnGroundModify += UpdateBuffers;
            // The callback is also invoked once right away, so showGrass matches the current
            // setting from the start.
            Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.VegetationQuality.AddModifyValueChangedCallbackAndInvokeOnce(OnVegetationQualityChanged);
        }

        protected override void OnUnload()
        {
            Singleton<GameSettingManager>.Instance.GameSettings.GraphicSettings.VegetationQuality.OnModifyValueChanged -= OnVegetationQualityChanged;
            Owner.MapGroundDisplaySubModule.OnGroundModify -= UpdateBuffers;
            // OnInitMapSize must have run first, since it creates this set and both buffers.
            grassIndexes.Clear();
            argsBuffer.Release();
            argsBuffer = null;
            positionBuffer.Release();
            positionBuffer = null;
            base.OnUnload();
        }

        private void OnVegetationQualityChanged(VegetationQualityType cur)
        {
            // Close hides the grass. The other levels only show it; none of them changes how much
            // grass is drawn.
            switch (cur)
            {
                case VegetationQualityType.Close:
                    showGrass = false;
                    break;
                case VegetationQualityType.Low:
                case VegetationQualityType.Middle:
                case VegetationQualityType.High:
                case VegetationQualityType.VeryHigh:
                    showGrass = true;
                    break;
            }
        }


        protected override void OnInitMapSize(Vector3Int mapSize)
        {
            base.OnInitMapSize(mapSize);
            this.mapX = mapSize.x;
            this.mapZ = mapSize.z;

            var count = mapX * mapZ;
            grassBuffer = new List<Vector4>(count);
            grassIndexes = new HashSet<int>(count);
            this.grass = new Vector4[count];
            // CreateBuffers binds the buffer to instanceMaterial and reads mesh, so OnLoad must
            // already have set both.
            CreateBuffers(mapX * mapZ);
        }

        public override void OnShowMap()
        {
            base.OnShowMap();
            mapisDisplay = true;
        }

        public override void OnHideMap()
        {
            base.OnHideMap();
            mapisDisplay = false;
        }

        int GetIndex(int x, int z)
        {
            // Cells are laid out row-major by x. In a map 10 cells deep in z, cell (3, 4) maps to
            // 3*10+4 = 34.
            return x * mapZ + z;
        }

        void CreateBuffers(int count)
        {
            if (positionBuffer != null)
                positionBuffer.Release();
            // The stride is 16 bytes, one Vector4 per instance. The capacity of mapX*mapZ covers
            // every ground cell.
            positionBuffer = new ComputeBuffer(count, 4 * 4);
            instanceMaterial.SetBuffer("_PosBuffer", positionBuffer);

            if (argsBuffer != null)
                argsBuffer.Release();
            argsBuffer = new ComputeBuffer(5, sizeof(uint), ComputeBufferType.IndirectArguments);
            if (mesh != null)
            {
                args[0] = mesh.GetIndexCount(0);
                // The instance count starts at 0, and UpdateBuffers sets it.
                args[1] = 0;
                args[2] = mesh.GetIndexStart(0);
                args[3] = mesh.GetBaseVertex(0);
            }
            else
            {
                // Without a mesh, all arguments are zero.
                args[0] = args[1] = args[2] = args[3] = 0;
            }
            argsBuffer.SetData(args);
        }

        private void LateUpdate()
        {
            if (!showGrass || !mapisDisplay)
            {
                return;
            }

            if (argsBuffer != null)
                Graphics.DrawMeshInstancedIndirect(mesh, 0, instanceMaterial, new Bounds(Vector3.zero, new Vector3(500.0f, 100.0f, 500.0f)), argsBuffer);
        }

        public void UpdateBuffers(HashSet<Block> blocks = null)
        {
            if (!Owner.MapIsLoaded) return;
            // A null set means a full rebuild. The list is refilled straight from every block
            // while UpdateArea also updates grassIndexes.
            if (blocks == null)
            {
                grassBuffer.Clear();
                foreach (var block in Owner.Blocks)
                {
                    UpdateArea(block, grassBuffer);
                }
            }
            else
            {
                // In a partial update only the given blocks change the set. The list is then
                // rebuilt from every index still present, so untouched cells keep their earlier
                // jittered positions.
                foreach (var item in blocks)
                {
                    UpdateArea(item);
                }

                grassBuffer.Clear();
                foreach (var item in grassIndexes)
                {
                    grassBuffer.Add(grass[item]);
                }
            }

            positionBuffer.SetData(grassBuffer);
            // The number of instances drawn equals the number of positions uploaded.
            args[1] = (uint)grassBuffer.Count;
            argsBuffer.SetData(args);
        }

        void UpdateArea(Block block, List<Vector4> grassBuffer = null)
        {
            int y = block.pos.y;
            // Only layers with y of 0 or less are handled, so upper floors never get grass.
            if (y > 0)
            {
                return;
            }

            int x = block.pos.x;
            int z = block.pos.z;

            var i = GetIndex(x, z);
            if (block.groundID != grassID)
            {
                grassIndexes.Remove(i);
            }
            else
            {
                grassIndexes.Add(i);

                Vector4 pos = TiledMapTransfrom.GridPosToworldPos(x, y, z);
                pos.w = size;
                grass[i] = pos;

                // Each update of a cell picks a new jitter of up to one unit either way in x and
                // z.
                grass[i].x += UnityEngine.Random.Range(-1f, 1f);
                grass[i].z += UnityEngine.Random.Range(-1f, 1f);
                // Only the full rebuild passes a list. Partial updates rebuild the list from
                // grassIndexes afterwards.
                grassBuffer?.Add(grass[i]);

                changed = true;
            }
        }

        public void OnLateUpdate(float dt)
        {
            LateUpdate();
        }

        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();
            UpdateBuffers();
        }
    }
}
