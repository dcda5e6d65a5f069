/*
 * Runs fires: AddFire lights or intensifies a fire on a unit, OnUpdate advances every FireAgent
 * each frame and removes burnt-out ones, and RemoveFire or EndFireImmediate take them away. The
 * first fire calls StartFireMode (alert, music, warning UI, statistics) and removing the last
 * calls EndFireMode, which undoes these and releases the save and time locks. The fires dictionary
 * and firesList hold the same agents, and spread is limited by a per-fire-event counter and the
 * number burning at once. Only the enabled flag is archived.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Helpers2;
using Zennerix;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.StatisticsNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Pool;

namespace ProjectSchoolNs.DisasterNs.FireNs
{
    /// <summary>
    /// 火灾管道只有在第一次着火和灭火的时候处理事件。
    /// </summary>
    public class FireModule : SubModule<DisasterModule>, IUpdatable, IArchiveableModule
    {
        /// <summary>
        /// One FireAgent per burning target; AddFire on a target already present raises its
        /// intensity instead of adding a second agent.
        /// </summary>
        public Dictionary<I_Unit, FireAgent> fires;

        /// <summary>
        /// fires表象管理
        /// firesList 管一次事件
        /// tree 才是核心
        /// </summary>

        public List<FireAgent> firesList;
        /// <summary>
        /// Queried by FindFire and FindFistFire with boxes built in grid coordinates.
        /// </summary>
        public Octree.BoundsOctree<FireAgent> tree;
        public FireModuleConfig config;
        public List<FireAgent> removeFireList;
        /// <summary>
        /// Cleared at the start of OnUpdate and drained after the agent loop, so only entries added
        /// during that same update are lit, each through AddFire with default flags.
        /// </summary>
        public List<(I_Unit, float)> AddfiresList;

        public bool enabled;

        /// <summary>
        /// 累计火源个数，超过就停止扩散
        /// </summary>
        int accumulatedFireCount = 0;

        private FireWarning warning;

        /// <summary>
        /// Used only for the fire-proof ignition roll.
        /// </summary>
        static System.Random random = new System.Random((int)DateTime.Now.Ticks);

        public event Action OnFireHappened;
        public event Action OnNewFireHappened;
        public event Action OnFireEnd;

        /// <summary>
        /// 是否存在火源
        /// </summary>
        public bool hasFire => fires.Count > 0;

        /// <summary>
        /// 只在游戏启动的时候构造一次.
        /// </summary>
        public FireModule()
        {
            fires = new Dictionary<I_Unit, FireAgent>();
            AddfiresList = new List<(I_Unit, float)>();
            removeFireList = new List<FireAgent>();
            // The config is read in the constructor, so maxSpreadCount, maxInstantFireCount,
            // happenTimeRange and fireProofFireChance are fixed from construction.
            config = GetConfig<FireModuleConfig>();
            tree = new Octree.BoundsOctree<FireAgent>(256, new Vector3(64,0,64), 1, 1.25f, null);
            firesList = new List<FireAgent>();
        }

        /// <summary>
        /// 尽量调用RemoveFire函数，而不是直接字典remove
        /// 理解：fire不存储有效的数据
        /// </summary>
        /// <param name="furnitureInstance"></param>
        /// <param name="inltFireIntensity"></param>
        public void AddFire(I_Unit furnitureInstance, float inltFireIntensity,bool lockGameSpeed = false,bool checkTime = false, bool ignoreFireProof = false)
        {
            // Any failed gate drops the request without a change: disabled module, an earthquake
            // in progress, disaster intensity zero or less, or (with checkTime) an hour outside
            // happenTimeRange.
            if (!enabled)
            {
                return;
            }

            if (Module<DisasterModule>.Instance.EarthquakeModule.isEarthquaking)
                return;

            if (Module<GameModeModule>.Instance.GameStartParameter.Preset.DisasterIntensity <= 0)
                return;

            if (checkTime && !Module<TimeModule>.Instance.DayHours.IsWithinIncluded(config.happenTimeRange.x,config.happenTimeRange.y))
                return;

            // 防火判断
            if (!ignoreFireProof && furnitureInstance is FurnitureInstance finst && Module<MapModule>.Instance.mapFieldModule.IsFireProof(finst.pos))
            {
                // A fire-proof cell ignites only when the roll is at most fireProofFireChance;
                // with 0.2 about four requests in five are dropped.
                if (random.NextDouble() > config.fireProofFireChance)
                {
                    return;
                }
            }

            // StartFireMode runs before the first agent is added, so hasFire is still false inside
            // it.
            if (!hasFire)
            {
                StartFireMode();

                // Speed is set to normal and locked only on the request that opens a fire event;
                // EndFireMode removes the lock.
                if (lockGameSpeed)
                {
                    Module<TimeModule>.Instance.SetSimulationSpeed(SimulationSpeedType.Normal);
                    Module<TimeModule>.Instance.AddTimeControlLocker(this);
                }
            }

            if (!fires.ContainsKey(furnitureInstance)) //如果家具没有火灾，或设施没有火灾
            {
                var fireAgent = new FireAgent(furnitureInstance, inltFireIntensity);
                fires.Add(furnitureInstance, fireAgent);
                // Saving is blocked while any fire burns; taken once a fire is in the list, so
                // that removing the last one (EndFireMode) always unregisters it.
                Module<GameControlModule>.Instance.RegisterSaveLocker(this);
                firesList.Add(fireAgent);
                OnNewFireHappened?.Invoke();
                // Counts new targets since StartFireMode reset it; OnUpdate stops spread once it
                // reaches maxSpreadCount.
                accumulatedFireCount++;
            }
            else //着过火的就叠加火势
            {
                // Stacking on an existing fire raises no event and does not count toward the
                // spread limit.
                fires[furnitureInstance].fireIntensity += inltFireIntensity;
            }
            
        }

        /// <summary>
        /// Removes the agent from both collections before destroying it, and ends fire mode when
        /// the dictionary becomes empty.
        /// </summary>
        public void RemoveFire(FireAgent fireAgent)
        {
            fires.Remove(fireAgent.fireTarget);
            firesList.Remove(fireAgent);

            fireAgent.DestroyFire();
            if (fires.Count == 0)
                EndFireMode();
        }
        
        /// <summary>
        /// Does nothing when no fire burns, so no end-of-fire popup appears; otherwise destroys
        /// every agent, empties both collections and runs EndFireMode once.
        /// </summary>
        public void EndFireImmediate()
        {
            if (this.firesList.Count <= 0)
                return;
            foreach (var fireAgent in this.firesList)
            {
                fireAgent.DestroyFire();
            }
            this.firesList.Clear();
            this.fires.Clear();
            EndFireMode();
        }

        public void Focus()
        {
            if (hasFire)
            {
                // Focuses the first agent in firesList, which is the oldest fire still present.
                firesList[0].fireTarget.Focus(0.1f);
            }
        }

        public System.Collections.Generic.List<FireAgent> FindFire(UnityEngine.Vector3 worldPosition,float Size, float height)
        {
            var fires = new System.Collections.Generic.List<FireAgent>();

            // The world position is turned into a grid position and the box is Size by height by
            // Size around it, so sizes are in grid units.
            tree.GetColliding(fires, new UnityEngine.Bounds(TiledMapTransfrom.WorldPosToGridPos(worldPosition),new UnityEngine.Vector3(Size,height,Size)));

            return fires;
        }

        /// <summary>
        /// 用这个，刷出来的火灾可能会烧再次烧起来
        /// </summary>
        /// <param name="worldPosition"></param>
        /// <param name="Size"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public FireAgent FindFistFire(UnityEngine.Vector3 worldPosition,float Size,float height)
        {
            var fires = new System.Collections.Generic.List<FireAgent>();

            tree.GetColliding(fires, new UnityEngine.Bounds(TiledMapTransfrom.WorldPosToGridPos(worldPosition), new UnityEngine.Vector3(Size, height, Size)));

            // Returns whichever colliding fire the tree lists first, or null when none collide.
            if(fires.Count > 0)
            {
                return fires[0];
            }

            return null;
        }

        public void OnUpdate(float dt)
        {
            if (dt <= 0)                //火灾时停止游戏，是假停止
                return;

            if (Module<GameModeModule>.Instance.GameStartParameter.Preset.DisasterIntensity <= 0)
            {
                return;
            }

            // The incoming dt is only used for the pause check; agents advance by the game's
            // scaled delta time.
            dt = Module<TimeModule>.Instance.GameDeltaTime;
            this.removeFireList.Clear();
            this.AddfiresList.Clear();

            // 扩散计数限制
            bool canAccumulate = accumulatedFireCount < config.maxSpreadCount && fires.Count < config.maxInstantFireCount;

            if (fires.Count >0) //如果有火源实体
            {
                // Spread is staggered over 59 frames: at frame 120, mod is 2, so only the agents
                // at enumeration positions 2, 61, 120 and so on may spread, and only while
                // canAccumulate holds.
                int mod = Time.frameCount % 59;
                int i = 0;

                foreach (var item in this.fires)
                {
                    item.Value.Update(dt, canAccumulate && i % 59 == mod);
                    i++;
                    // Burnt-out agents are only collected here, because removing from the
                    // dictionary during its foreach would throw.
                    if (item.Value.isDestory)
                    {
                        this.removeFireList ??= CollectionPool<List<FireAgent>, FireAgent>.Get();
                        this.removeFireList.Add(item.Value);
                    }
                }
             
            }

            if(this.AddfiresList.Count >0)
            {
                // Queued fires are lit after the loop for the same reason; each can raise
                // OnNewFireHappened.
                foreach (var tp in this.AddfiresList) 
                { 
                    //这里计算增加的tick事件很安全
                    AddFire(tp.Item1, tp.Item2); 
                }
            }

            if (this.removeFireList.Count > 0)
            {
                // Removals come last; when the final agent goes, RemoveFire ends fire mode.
                foreach (var fireAgent in this.removeFireList)
                {
                    RemoveFire(fireAgent);
                }
            }
        }

        /// <summary>
        /// Shows the alert popup whose button focuses the first fire, switches to emergency music,
        /// sets the global "Fire" flag, resets the spread counter, creates the warning UI and
        /// counts the fire in statistics.
        /// </summary>
        private void StartFireMode()
        {
            CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("发生了火灾"),FrameworkNs.Framework.I18nMgr.GetText("失火啦！","快组织同学们避难！"), SpriteTable.GetSprite("UITiled_65"), () =>
            {
                this.Focus();
            }, null, 5);
           
            Singleton<BGMManager>.Instance.StartFireEmergency();
            Module<GlobalVariableModule>.Instance.SVC.SetValue("Fire", true);
            OnFireHappened?.Invoke();

            accumulatedFireCount = 0;
            warning = ObjectTable.GetUIDataInstanceComponment<FireWarning>("", UILayer.TopUI);
            
            GameObject root = SceneObjectLibrary.Instance.GetGameObject("DisasterWarningRoot");
            // The warning is moved under the scene's warning root only when that object exists;
            // otherwise it stays where it was created.
            if (root != null)
            {
                warning.transform.SetParent(root.transform);
            }

            warning.SetData();
            Module<StatisticsModule>.Instance.fireCount++;
        }
        /// <summary>
        /// Releases the save lock and any time lock, restores music and the "Fire" flag, destroys
        /// the warning if still alive and shows the fire-over popup.
        /// </summary>
        private void EndFireMode()
        {
            Module<GameControlModule>.Instance.UnregisterSaveLocker(this);
            Singleton<BGMManager>.Instance.EndFireEmergency();
            Module<GlobalVariableModule>.Instance.SVC.SetValue("Fire", false);
            OnFireEnd?.Invoke();
            Module<TimeModule>.Instance.RemoveTimeControlLocker(this);

            if (warning) Helpers.DestroySelf(warning.gameObject);
            CommonMessageBox.NewSoftMessageBoxV2(FrameworkNs.Framework.I18nMgr.GetText("key火灾结束弹窗标题", "火灾结束"), FrameworkNs.Framework.I18nMgr.GetText("key火灾结束弹窗描述", "快去检查一下同学们有没有受伤，还有设施的损坏情况，请务必建造消防用品，扩大消防覆盖范围。"), null, null, null, 10f);
        }

        /// <summary>
        /// Rounds x and z to an even cell: 5 becomes 4, and -3 becomes -2 because -3 % 2 is -1 in
        /// C#.
        /// </summary>
        private static Vector3Int AlignBuilding(Vector3Int position)
        {
            position.x -= position.x % 2;
            position.z -= position.z % 2;
            return position;
        }

        [ArchiveDataIdentity("FireModuleArchiveData")]
        [Serializable]
        public class FireModuleArchiveData : ArchiveData
        {
            public bool enabled;
        }

        /// <summary>
        /// Only enabled is restored; fires themselves are not archived, and saving is blocked while
        /// any burn.
        /// </summary>
        void IArchiveableModule.OnLoadArchive(ArchiveContext archiveContext)
        {
            FireModuleArchiveData archive = archiveContext.GetData<FireModuleArchiveData>();
            this.enabled = archive.enabled;
        }

        void IArchiveableModule.OnSaveArchive(ArchiveContext archiveContext)
        {
            FireModuleArchiveData archive = archiveContext.GetData<FireModuleArchiveData>();
            archive.enabled = this.enabled;
        }
    }
}
