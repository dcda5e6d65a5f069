/*
 * Tracks a 0 to 1 cleanliness value for every map block and mirrors it to the GPU and to trash
 * props. Changes come through SetCleanliness and the two Modify methods, fed by character
 * movement, area effects, a daily drop on building cells and a twenty-minute drop near characters;
 * each clamps the block value, adds or removes trash, and queues the cell in SetDataList. Each
 * update sends the queued cells to a compute kernel that writes them into a shared 3D texture.
 * OnInitMapSize must run first, as it creates SetDataList, the texture and the kernel ids.
 */
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Zennerix.Map.Object;
using Zennerix.GameItemSystem;
using FrameworkNs;
using PlaceFinderTools;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.EnvironmentNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.TimeNs;
using Zennerix.Map;
using Unity.Mathematics;
using Sirenix.OdinInspector;

namespace ProjectSchoolNs.CleanlinessNs
{

    // 清洁度
    public class CleanlinessSubModule : MapSubModule, IUpdatable
    {

        /// <summary>
        /// Defaults only; OnLoad overwrites all six from the config asset.
        /// </summary>
        public float CleanlinessNatureAttenuation = -0.02f;
        public float CleanlinessDecayWithInnerShoe = -0.0005f;
        public float CleanlinessDecayWithOtherShoe = -0.001f;
        public float CleanlinessDecayByCharacter = -0.005f;
        public float CleanlinessDecayByCharacterWithRain = -0.005f;
        public float CleanGain = 0.1f;
        /// <summary>
        /// Keyed by grid cell, so there is at most one trash instance per cell; entries are created
        /// with NeedSave off, so trash is rebuilt from cleanliness on load rather than saved.
        /// </summary>
        public Dictionary<Vector3Int, GameItemInstance> TrashDic = new Dictionary<Vector3Int, GameItemInstance>();
        public RenderTexture CleanlinessLayout;
        public ComputeShader shader;
        /// <summary>
        /// Index 0 is the SetCleanlinessData kernel, which writes ModifyerBuffer entries into the
        /// texture; index 1 is SetCleanlinessNatureAttenuation.
        /// </summary>
        private int[] Kernel;
        public ComputeBuffer ModifyerBuffer;
        public ComputeBuffer ReadBackBuffer;
        /// <summary>
        /// Uploaded as raw elements of ModifyerBuffer, with the stride taken from Marshal.SizeOf;
        /// pos carries the grid cell in xyz.
        /// </summary>
        [Serializable]
        public struct CleanData
        {
            public float data;
            public Vector4 pos;
        }

        /// <summary>
        /// Cells waiting for the next GPU upload, one entry per cell so later writes in a frame
        /// replace earlier ones; null until OnInitMapSize runs.
        /// </summary>
        public Dictionary<Vector3Int, CleanData> SetDataList;

        public List<GameItemInstance> items;

        public GameItemGroup TrashObject;
        public bool disableCleaness;
        /// <summary>
        /// One float per cell, filled from ReadBackBuffer by the debug readback.
        /// </summary>
        public float[] readBackData;
        private System.Random ramdom;

        protected override void OnLoad()
        {
            base.OnLoad();

            CleanlinessModuleConfig config = GetConfig<CleanlinessModuleConfig>();

            shader = config.shader;
            CleanlinessNatureAttenuation = config.CleanlinessNatureAttenuation;
            CleanlinessDecayWithInnerShoe = config.CleanlinessDecayWithInnerShoe;
            CleanlinessDecayWithOtherShoe = config.CleanlinessDecayWithOtherShoe;
            CleanlinessDecayByCharacter = config.CleanlinessDecayByCharacter;
            CleanlinessDecayByCharacterWithRain = config.CleanlinessDecayByCharacterWithRain;
            CleanGain = config.CleanGain;
            this.TrashObject = config.TrashObject;
            Shader.SetGlobalTexture("DirtyTex", config.dirtyTex);
        }

        protected override void OnStart()
        {
            base.OnStart();
            TimeModule.Instance.OnDayChanged.AddListener(OnDayChanged);
            TimeModule.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(RefreshCharacterAttenuation);
        }

        private void OnDayChanged(int pre, int cur)
        {
            RefreshCleanlinessNatureAttenuation();
        }

        protected override void OnStop()
        {
            TimeModule.Instance.OnDayChanged.RemoveListener(OnDayChanged);
            TimeModule.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(RefreshCharacterAttenuation);

            base.OnStop();
        }

        protected override void OnUnload()
        {
            // Releases the texture and buffers made in OnInitMapSize and clears the global binding
            // so shaders stop sampling a destroyed texture.
            if (CleanlinessLayout)
            {
                DestroyImmediate(CleanlinessLayout, true);
            }
            Shader.SetGlobalTexture("CleanlinessLayout", null);

            ModifyerBuffer?.Release();
            ModifyerBuffer = null;

            ReadBackBuffer?.Release();
            ReadBackBuffer = null;

            base.OnUnload();
        }

        protected override void OnCleanMap()
        {
            base.OnCleanMap();
            CleanTrash();
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);

            if (mapPO.Cleanliness == null)
            {
                //如果没有数据，不应该清除方块中cleanliness的数据。
                //地形工具中的挖地可以设置单个方块，如果有bug，这里先不读取全部覆盖会出问题。
                return;
            }

            if (mapPO.Cleanliness.CleanlinessItems == null)
            {
                //为了兼容之前发布的官方存档，CleanlinessItems的数量如果为0，就不会存储和读取，但是后续二次存档需要存储（免得二次存档时数据丢失）。
                return;
            }

            // Pending GPU writes and current trash are dropped before the saved cells are
            // reapplied, so only the loaded state is uploaded.
            SetDataList.Clear();
            CleanTrash();

            foreach (CleanlinessItem_PO clenlinessItem_PO in mapPO.Cleanliness.CleanlinessItems)
            {
                var block = Owner.GetBlock(clenlinessItem_PO.Pos);
                block.Cleanliness = clenlinessItem_PO.Cleanliness;

                MapModule module = MapModule.Instance;
                Vector3Int mapSize = module.MapSize;
                // Seeds Unity's random state with the cell's flat index, as UpdateTrash does, so a
                // cell gets the same threshold in [0, 0.75] on load as at runtime; cleanliness 0.8
                // never spawns trash, 0 always does.
                UnityEngine.Random.InitState(CydaLin.Kit.Get3DArrayIndex(mapSize, clenlinessItem_PO.Pos));
                var random = UnityEngine.Random.Range(0, 0.75f);

                if (block.Cleanliness <= random)
                {
                    TrashDic.Add(clenlinessItem_PO.Pos, CreateTrash(clenlinessItem_PO.Pos));
                }

                // Queues the loaded value for the next update's dispatch; blocks not listed in the
                // save keep their current value.
                SetDataList[clenlinessItem_PO.Pos] = new CleanData() { pos = (Vector3)clenlinessItem_PO.Pos, data = block.Cleanliness };
            }
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            mapPO.Cleanliness = CreateCleanlinessPO();
        }

        private Cleanliness_PO CreateCleanlinessPO()
        {
            Cleanliness_PO cleanliness_PO = new Cleanliness_PO();
            foreach (Block block in Owner.Blocks)
            {
                // Only blocks below full cleanliness are written; a block at 1, or within float
                // tolerance of it, is left out, so an all-clean map saves an empty list.
                if (block.Cleanliness < 1.0f && !Mathf.Approximately(block.Cleanliness, 1.0f))
                {
                    cleanliness_PO.CleanlinessItems.Add(new CleanlinessItem_PO { Pos = block.pos, Cleanliness = block.Cleanliness });
                }
            }

            return cleanliness_PO;
        }

        private void CleanTrash()
        {
            // Removes every trash instance from the game item module before emptying the
            // dictionary, so no trash stays in the world untracked.
            foreach (var (pos, item) in TrashDic)
            {
                FrameworkNs.Module<GameItemModule>.Instance.RemoveGameItem(item);
            }

            TrashDic.Clear();
        }


        protected override void OnInitMapSize(Vector3Int mapSize)
        {
            base.OnInitMapSize(mapSize);

            var x = mapSize.x;
            var y = mapSize.y;
            var z = mapSize.z;

            // Sized to the cell count: a 10 by 4 by 10 map gives 400 floats and a 400-element
            // readback buffer.
            readBackData = new float[x * y * z];
            SetDataList = new Dictionary<Vector3Int, CleanData>(x * y * z);
            if (CleanlinessLayout)
            {
                DestroyImmediate(CleanlinessLayout, true);
            }
            // The texture is x by y with volumeDepth z, four float channels per cell; random write
            // is required for the compute kernel to write into it.
            CleanlinessLayout = new RenderTexture(x, y, 0, RenderTextureFormat.ARGBFloat);
            CleanlinessLayout.enableRandomWrite = true;
            CleanlinessLayout.dimension = UnityEngine.Rendering.TextureDimension.Tex3D;
            CleanlinessLayout.volumeDepth = z;
            CleanlinessLayout.filterMode = FilterMode.Bilinear;
            CleanlinessLayout.wrapMode = TextureWrapMode.Clamp;
            CleanlinessLayout.Create();
            ReadBackBuffer?.Release();
            ReadBackBuffer = new ComputeBuffer(mapSize.x * mapSize.y * mapSize.z, sizeof(float));
            Shader.SetGlobalTexture("CleanlinessLayout", CleanlinessLayout);
            Shader.SetGlobalFloat("NatureAttenuation", CleanlinessNatureAttenuation);
            Shader.SetGlobalBuffer("ReadBackBuffer", ReadBackBuffer);

            Kernel = new int[2];
            Kernel[0] = shader.FindKernel("SetCleanlinessData");
            Kernel[1] = shader.FindKernel("SetCleanlinessNatureAttenuation");
            shader.SetTexture(Kernel[0], "CleanlinessLayout", CleanlinessLayout);
            // InltDisplay uses Kernel and the texture binding set just above, so this call must
            // stay after them.
            InltDisplay(x, y, z);
            Shader.SetGlobalInt("IsPlaying", 1);
        }

        private void InltDisplay(int x, int y, int z)
        {
            TrashDic.Clear();
            // Builds one CleanData per cell from the current block values, with w set to 1, and
            // uploads the whole map in one dispatch.
            var arrayModifyer = new Array3D<CleanData>(x, y, z);
            for (int i = 0; i < x; i++)
                for (int j = 0; j < y; j++)
                    for (int k = 0; k < z; k++)
                    {
                        var tile = Owner.GetBlockUnsafe(i, j, k);
                        var modifyer = new CleanData()
                        {
                            pos = new Vector4(i, j, k, 1),
                            data = tile.Cleanliness
                        };

                        arrayModifyer[i, j, k] = modifyer;
                    }

            if (ModifyerBuffer != null)
            {
                ModifyerBuffer.Release();
                ModifyerBuffer = null;
            }

            ModifyerBuffer = new ComputeBuffer(arrayModifyer.Array.Length, System.Runtime.InteropServices.Marshal.SizeOf(typeof(CleanData)));
            ModifyerBuffer.SetData(arrayModifyer.Array);
            shader.SetBuffer(Kernel[0], "ModifyerBuffer", ModifyerBuffer);
            // Thread groups are the element count divided by 64, rounded up: 400 cells give 7
            // groups.
            shader.Dispatch(Kernel[0], Mathf.CeilToInt(arrayModifyer.Array.Length / 64.0f), 1, 1);
        }


        // test

        public void DirtyGroundTester()
        {
            // Test helper that lowers every cell by a random amount in [-1, 0], still scaled by
            // each block's ground rate.
            Vector3Int mapSize = Owner.MapSize;
            for (int j = 0; j < mapSize.x; j++)
            {
                for (int k = 0; k < mapSize.y; k++)
                {
                    for (int l = 0; l < mapSize.z; l++)
                    {
                        ModifyCleanlinessUnsafe(new Vector3Int(j, k, l), UnityEngine.Random.Range(-1f, -0f));
                    }
                }
            }
        }


        // 监测度
        [Button]
        void ReadBackData()
        {
            // 读取ComputeBuffer数据
            ReadBackBuffer.GetData(readBackData, 0, 0, Owner.MapSize.x * Owner.MapSize.y * Owner.MapSize.z);

            // Draws one vertical debug line per cell whose length and red intensity equal the
            // read-back value, visible for 10 seconds.
            for (int i = 0; i < readBackData.Length; i++)
            {
                Vector3 pos = TiledMapTransfrom.GridPosToworldPos(CydaLin.Kit.Get3DArrayPos(Owner.MapSize, i));
                Debug.DrawLine(pos, pos + (Vector3.up * readBackData[i] * 1), new Color(readBackData[i], 0, 0, 1), 10f);
            }
        }

        public void SerDirtyArea(Vector3Int position, int range, float value, float falloff = 0f, GameItem trashItem = null)
        {
            // offset starts at value and moves by falloff after each in-map cell, capped at 0 so
            // the spread never cleans; with value -0.5 and falloff 0.1 the cells get -0.5, -0.4,
            // -0.3 and so on down to 0. Cells outside the map are skipped without advancing it.
            float offset = value;

            // PointSearch works on the x and z plane, so every touched cell stays at position.y.
            foreach (var item in PlaceFinderTools.PlaceFinder.PointSearch(new Vector2Int(position.x, position.z), range))
            {
                if (!Owner.CheckPointInMap(item.x, position.y, item.y))
                {
                    continue;
                }

                Vector3Int p = new Vector3Int(item.x, position.y, item.y);

                ModifyCleanlinessUnsafe(p, offset);

                offset += falloff;
                offset = Mathf.Min(offset, 0);
            }

            if (trashItem == null)
            {
                return;
            }

            // A given trash item replaces whatever trash already sits at the center cell.
            if (TrashDic.Remove(position, out GameItemInstance existing))
            {
                existing.DestroySelf();
            }

            TrashDic.Add(position, CreateTrash(position, trashItem));
        }

        private void RefreshCleanlinessNatureAttenuation()
        {
            // Runs on each day change: every cell occupied by a building loses
            // CleanlinessNatureAttenuation, scaled by its ground rate.
            foreach (var item in Owner.BuildingSubModule.buildingDic.Values)
            {
                foreach (var occupy in item.Occupy)
                {
                    ModifyCleanlinessUnsafe(occupy, CleanlinessNatureAttenuation);
                }
            }
        }

        //20分钟随机更改 清洁度
        private void RefreshCharacterAttenuation()
        {
            foreach (var characterEntity in CharacterModule.Instance.characterList)
            {
                int3 i = TiledMapTransfrom.WorldPosToGridPosToInt3(characterEntity.Position);
                // Range(-1, 2) on ints yields -1, 0 or 1, so the dirtied cell is the character's
                // own cell or one of its eight neighbours on the same level.
                Vector3Int vec = new Vector3Int(i.x + UnityEngine.Random.Range(-1, 2), i.y, i.z + UnityEngine.Random.Range(-1, 2));
                if (!Owner.CheckPointInMap(vec.x, vec.y, vec.z))
                {
                    continue;
                }

                ModifyCleanlinessUnsafe(vec, CleanlinessDecayByCharacter);
            }
        }

        // 改变地面的 清洁度
        public void SetCharacterMakeGroundDirty(CharacterEntity character)
        {
            Vector3Int GroundPos = character.GridPosition;

            if (!Owner.CheckPointInMap(GroundPos.x, GroundPos.y, GroundPos.z))
            {
                return;
            }

            // Both decays are negative by default, so ModifyCleanlinessUnsafe scales them by the
            // ground's CleanlinessRate.
            ModifyCleanlinessUnsafe(GroundPos, TennkiModule.Instance.Weater.isRain ? CleanlinessDecayByCharacterWithRain : CleanlinessDecayWithOtherShoe);
        }
        public void Cleanup()
        {
            // Sets every dirty block back to 1 through SetCleanliness, which also removes its
            // trash, since 1 is above any threshold, and queues the GPU update.
            foreach (var block in Owner.Blocks)
            {
                if (block.Cleanliness < 1.0f && !Mathf.Approximately(block.Cleanliness, 1.0f))
                {
                    SetCleanliness(block.pos, 1f);
                }
            }
        }
        void IUpdatable.OnUpdate(float dt)
        {
            // SetDataList is null until OnInitMapSize runs, so updates before then do nothing.
            if (SetDataList == null)
            {
                return;
            }

            if (SetDataList.Count > 0)
            {
                DataDispatch();
            }
        }

        public void DataDispatch()
        {
            // A new buffer sized to the pending count is made on each dispatch, so the previous
            // one is released first.
            if (ModifyerBuffer != null)
            {
                ModifyerBuffer.Release();
            }

            ModifyerBuffer = new ComputeBuffer(SetDataList.Count, System.Runtime.InteropServices.Marshal.SizeOf(typeof(CleanData)));
            ModifyerBuffer.SetData(SetDataList.Values.ToArray());
            shader.SetBuffer(Kernel[0], "ModifyerBuffer", ModifyerBuffer);
            shader.Dispatch(Kernel[0], Mathf.CeilToInt(SetDataList.Count / 64.0f), 1, 1);
            SetDataList.Clear();
        }

        public void AddDataList((Vector3Int, float) data)
        {
            // Remove then Add keeps only the newest value for a cell, so several changes in one
            // frame upload once.
            SetDataList.Remove(data.Item1);
            SetDataList.Add(data.Item1, new CleanData() { pos = (Vector3)data.Item1, data = data.Item2 });

        }

        public void SetCleanliness(Vector3Int pos, float value)
        {
            if (disableCleaness)
            {
                value = 1f;
            }

            var block = Owner.GetBlock(pos);

            // Cells without ground are always stored as fully clean, whatever value is passed.
            if (block.haveGround == false)
            {
                value = 1;
            }

            block.Cleanliness = Mathf.Clamp01(value);

            // Trash is updated from the clamped value before the change is queued for the GPU.
            UpdateTrash(pos, block);

            AddDataList((pos, block.Cleanliness));
        }

        /// <summary>
        /// 更新垃圾分布
        /// </summary>
        /// <param name="pos"></param>
        /// <param name="currentBlock"></param>
        private void UpdateTrash(Vector3Int pos, Block currentBlock)
        {
            MapModule module = MapModule.Instance;
            Vector3Int mapSize = module.MapSize;
            // Reseeding makes the threshold fixed per cell, so trash appears and disappears at the
            // same cleanliness each time; it also resets Unity's shared random state, so the item
            // CreateTrash picks and where it places it are the same for a cell too.
            UnityEngine.Random.InitState(CydaLin.Kit.Get3DArrayIndex(mapSize, pos));
            var random = UnityEngine.Random.Range(0, 0.75f);

            if (currentBlock.Cleanliness <= random)
            {
                if (!TrashDic.ContainsKey(pos))
                {
                    TrashDic.Add(pos, CreateTrash(pos));
                }
            }
            else
            {
                // Above the threshold the cell's trash, if any, is removed from both the world and
                // the dictionary.
                if (TrashDic.Remove(pos, out GameItemInstance instance))
                {
                    FrameworkNs.Module<GameItemModule>.Instance.RemoveGameItem(instance);
                }
            }
        }

        private GameItemInstance CreateTrash(Vector3Int Pos, GameItem item)
        {
            // Places the given item within 0.3 units of the cell centre on x and z with a random
            // rotation.
            var Item = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(
                item,
                TiledMapTransfrom.GridPosToworldPos(Pos) + new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), 0, UnityEngine.Random.Range(-0.3f, 0.3f)),
                UnityEngine.Random.Range(0f, 360f),
                true);

            Item.NeedSave = false;


            return Item;
        }

        private GameItemInstance CreateTrash(Vector3Int Pos)
        {
            // Picks a random item from TrashObject and scatters it up to 1 unit from the cell
            // centre.
            int random = UnityEngine.Random.Range(0, TrashObject.itemGroup.Count);

            var Item = FrameworkNs.Module<GameItemModule>.Instance.CreateGameItem(
                TrashObject.itemGroup[random],
                TiledMapTransfrom.GridPosToworldPos(Pos) + new Vector3(UnityEngine.Random.Range(-1f, 1), 0, UnityEngine.Random.Range(-1f, 1)),
                UnityEngine.Random.Range(0f, 360f),
                true);

            Item.NeedSave = false;

            return Item;
        }

        public void ModifyCleanliness(Vector3Int pos, float value, bool ignoreGroundRate = false)
        {
            // With cleanliness disabled, value becomes +1, which after clamping leaves the block
            // fully clean.
            if (disableCleaness)
            {
                value = 1f;
            }

            var block = Owner.GetBlock(pos);
            var ground = Owner.MapGroundDisplaySubModule.GetGround(block.groundID);

            // Only dirtying is scaled by the ground's CleanlinessRate, unless ignoreGroundRate is
            // set; cleaning adds value as is. A -0.005 decay on ground with rate 0.5 removes
            // 0.0025.
            if (value < 0)
            {
                if (ignoreGroundRate)
                {
                    block.Cleanliness += value;
                }
                else
                {
                    block.Cleanliness += (value * ground.CleanlinessRate);
                }
            }
            else
            {
                block.Cleanliness += value;
            }

            // Trash is decided before the clamp; a sum below 0 or above 1 compares the same way as
            // its clamped value would, since the threshold lies in [0, 0.75].
            UpdateTrash(pos, block);

            block.Cleanliness = Mathf.Clamp01(block.Cleanliness);


            AddDataList((pos, block.Cleanliness));
        }
        /// <summary>
        /// Same as ModifyCleanliness, but reads the block without bounds checks, so callers must
        /// check CheckPointInMap first.
        /// </summary>
        public void ModifyCleanlinessUnsafe(Vector3Int pos, float value, bool ignoreGroundRate = false)
        {
            if (disableCleaness)
            {
                value = 1f;
            }

            var block = Owner.GetBlockUnsafe(pos);
            var ground = Owner.MapGroundDisplaySubModule.GetGround(block.groundID);

            if (value < 0)
            {
                if (ignoreGroundRate)
                {
                    block.Cleanliness += value;
                }
                else
                {
                    block.Cleanliness += (value * ground.CleanlinessRate);
                }
            }
            else
            {
                block.Cleanliness += value;
            }

            UpdateTrash(pos, block);

            block.Cleanliness = Mathf.Clamp01(block.Cleanliness);


            AddDataList((pos, block.Cleanliness));
        }
    }
}
