/*
 * Represents one placed piece of furniture on the tile map and keeps every map registry in step
 * with it. Construction looks up the template. Init then spawns the prefab under its floor's
 * furniture group, writes the furniture's pad cells into map blocks through SetMapData, and fires
 * the template's build event. Moving and deleting undo the same records: the GameObject link
 * table, octree data, slot lists, map colliders, area ownership and services. MoveFurniture clears
 * map data before it changes pos and dir, because the cells written depend on both. Breaking and
 * repairing swap materials and toggle slot registration and services. Selection, dragging,
 * interaction, commands and scene icons connect the object to the UI and character systems.
 */
using CharacterBehaviour;
using Cinemachine;
using FrameworkNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Common;
using Zennerix.GameItemSystem;
using Zennerix.Map;
using Zennerix.MissionSystem;
using Zennerix.OrganizationSystem;
using Newtonsoft.Json;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.FireNs;
using ProjectSchoolNs.InteractiveNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs.MapNs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.TextCore;
using UnityEngine.UI;
using UnityEngine.Video;
using Debug = UnityEngine.Debug;
using TaskEvent = ProjectSchoolNs.TimeNs.TaskEvent;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs.WorldNs
{
    public class FurnitureInstance : IInteractable, ICharacterCommandExecutor, ICommandProvider, I_Unit, I_FollowableTarget, IDestroyable, I_Fireable, I_ServiceSource, I_MapFieldSource, IMapUnit, IBreakable, I_Selecteable, I_SelectableOctreeAgent, IDraggableSelectable, IBoundableTarget
    {
        #region 字段与属性

        /// <summary>
        /// Grid cell of the furniture's anchor. The y component doubles as the floor index, and
        /// every occupied cell is this value plus a pad offset rotated by dir.
        /// </summary>
        public Vector3Int pos;
        /// <summary>
        /// Holds a copy of the array passed to the full constructor, so later changes to the
        /// caller's array do not reach it.
        /// </summary>
        public int[] styleSelection;
        /// <summary>
        /// Backing field for visable. The setter mirrors it onto the spawned object's active state.
        /// </summary>
        private bool _visable;
        public FourDirAxis dir;
        /// <summary>
        /// Passed with dir to PlaceableBase.GetPadOccupy to choose which pad cells the furniture
        /// covers.
        /// </summary>
        public Vector3 size;
        /// <summary>
        /// Enabled only when the root object has a BoxCollider (see UpdateBoundsAndWorldPos).
        /// GetPosition prefers it over the grid-derived worldPos.
        /// </summary>
        public Optional<Vector3> WorldPosWithCollider;
        /// <summary>
        /// Scene object spawned by PlaceFurnitureInstance. It is null until the first placement,
        /// and DeleteFurnitureInstance destroys it.
        /// </summary>
        public GameObject Furnitureinstance;
        /// <summary>
        /// When this has no value, FireCoefficient falls back to the template's value.
        /// </summary>
        public float? overwrideFireCoefficientl;
        /// <summary>
        /// When this has no value, MaxHP falls back to the template's MaxHp.
        /// </summary>
        public float? overwrideMaxHP;
        /// <summary>
        /// Checked first in IsLocked. Setting it blocks both deleting and dragging.
        /// </summary>
        public bool lockFurniture;
        private Area owner;
        /// <summary>
        /// Collected from the spawned prefab's children in PlaceFurnitureInstance. Each slot's
        /// index is its position in this array.
        /// </summary>
        public InteractiveSlot[] interactiveSlot;
        /// <summary>
        /// Filled from the prefab's children at placement. Each entry is initialised with this
        /// instance and then receives its spawn, move, break, repair, level-up and destroy
        /// callbacks.
        /// </summary>
        public List<FurnitureBehaviour> behaviourList;
        public int Score;
        /// <summary>
        /// Fed to organizationPorpertyOverwride.Evaluate in GetOrganizationPorperty when the
        /// template defines that curve.
        /// </summary>
        public float quality;
        /// <summary>
        /// Every subscriber is invoked through GetInvocationList and the results are summed in
        /// GetTemperature. A set override replaces the template temperature.
        /// </summary>
        public Func<float> GetTemperatureOverwride;
        /// <summary>
        /// Invoked directly. For a multicast delegate C# returns only the last subscriber's value.
        /// </summary>
        public Func<double> GetBrightnessOverwride;
        /// <summary>
        /// Invoked directly like the brightness override, so with several subscribers only the last
        /// one's value is used.
        /// </summary>
        public Func<float> GetNoiseOverwride;
        public FurnitureBuildAnimationAgent spawnAnimation;
        /// <summary>
        /// Backing field for state. Every assignment raises OnStateChange, even when the value is
        /// unchanged.
        /// </summary>
        private FurnitureState _state;
        [HideInInspector]
        private float hp;
        /// <summary>
        /// Guard for SetMapData. Adding and clearing only take effect when this differs from the
        /// requested direction, so repeated adds or clears are ignored.
        /// </summary>
        private bool mapDataAdded;
        /// <summary>
        /// Set at the end of DeleteFurniture. It makes later deletes return at once and makes
        /// interaction checks and hover handling bail out.
        /// </summary>
        private bool isDestory;
        private bool isSelect;
        public bool debug;
        public bool draging;
        /// <summary>
        /// The slot whose type supplied service. It is picked together with service in the Owner
        /// setter.
        /// </summary>
        private InteractiveSlot serviceSlot;
        /// <summary>
        /// Unscaled seconds since BeginDrag. Draging compares it with 0.5 to tell a click from a
        /// drag.
        /// </summary>
        private float draggingTime;
        /// <summary>
        /// World-space bounds recomputed by UpdateBoundsAndWorldPos whenever the furniture is
        /// placed or moved.
        /// </summary>
        private Bounds bounds;
        public float FireProgress;

        public long TempleteId { get; private set; }
        /// <summary>
        /// Written into each covered block as MainFurniture while the map data is added, and used
        /// as the GuidLink key when deleting.
        /// </summary>
        public long InstanceId { get; private set; }

        public int floor => pos.y;

        public bool visable
        {
            get => _visable;
            // Setting this before Furnitureinstance exists only stores the flag.
            // PlaceFurnitureInstance applies it when it spawns the object.
            set
            {
                _visable = value;
                if (Furnitureinstance != null)
                {
                    Furnitureinstance.SetActive(value);
                }
            }
        }

        public Vector3Int GridPosition => pos;

        /// <summary>
        /// Converts pos through the tile map transform each time it is read, so it follows moves
        /// without any caching.
        /// </summary>
        public Vector3 worldPos => TiledMapTransfrom.GridPosToworldPos(pos);

        public float FireCoefficient
        {
            // The setter always stores a non-null float, so once assigned the override stays in
            // place and the template value is no longer consulted.
            get
            {
                if (overwrideFireCoefficientl.HasValue)
                {
                    return overwrideFireCoefficientl.Value;
                }
                return furniture.FireCoefficient;
            }
            set => overwrideFireCoefficientl = value;
        }

        public float MaxHP
        {
            // Like FireCoefficient, this cannot be reset to the template value through its setter
            // once it has been assigned.
            get
            {
                if (overwrideMaxHP.HasValue)
                {
                    return overwrideMaxHP.Value;
                }
                return furniture.MaxHp;
            }
            set => overwrideMaxHP = value;
        }

        /// <summary>
        /// Checks the template's disallowDelete flag first, then IsLocked. The reason returned is
        /// the one from the first check that fails.
        /// </summary>
        public bool CanDelete(out string reason)
        {
            if (furniture.disallowDelete)
            {
                reason = Framework.I18nMgr.GetText("key无法移除该家具", "无法移除该家具");
                return false;
            }
            if (IsLocked(out reason))
            {
                return false;
            }
            reason = null;
            return true;
        }

        public bool CanDrag => CanDrag_(out _);

        /// <summary>
        /// Checks run in this order: broken, template disableMove, lock, wonder furniture. The
        /// broken and wonder cases fail with a null reason, and only disableMove and IsLocked
        /// supply text.
        /// </summary>
        public bool CanDrag_(out string reason)
        {
            reason = null;
            if (isBroken)
            {
                return false;
            }
            if (furniture.disableMove)
            {
                reason = Framework.I18nMgr.GetText("key无法移动该家具", "无法移动该家具");
                return false;
            }
            if (IsLocked(out reason))
            {
                return false;
            }
            if (furniture.isWonderFurniture)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first reason that applies: the explicit lock flag, then the cell not being
        /// held as school land (ignored in god mode), then the first behaviour that reports itself
        /// locked.
        /// </summary>
        public bool IsLocked(out string reason)
        {
            if (lockFurniture)
            {
                reason = Framework.I18nMgr.GetText("该家具被锁定", null);
                return true;
            }
            if (!isInSchool && !GlobalToolsModule.instance.godMode)
            {
                reason = Framework.I18nMgr.GetText("key未拥有该家具", "未拥有该家具");
                return true;
            }
            if (behaviourList != null)
            {
                foreach (FurnitureBehaviour behaviour in behaviourList)
                {
                    if (behaviour.IsLocked(out reason))
                    {
                        return true;
                    }
                }
            }
            reason = null;
            return false;
        }

        /// <summary>
        /// Stricter than CanDelete: any pillar behaviour whose canDelete is false also prevents
        /// removal.
        /// </summary>
        public bool CanRemoveImplicitly
        {
            get
            {
                if (!CanDelete(out _))
                {
                    return false;
                }
                if (behaviourList != null && behaviourList.Any(b => b is FurniturePillar pillar && !pillar.canDelete))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when the map land sub-module holds the anchor cell. Only pos is checked, not the
        /// other occupied cells.
        /// </summary>
        public bool isInSchool => Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(pos);

        public Area Owner
        {
            get => owner;
            // Assigning a Room can be refused. For each state block whose y has bit 0 set, bit 0
            // of x must match whether the room is inside. For example, with y=1 and x=0, assigning
            // an inside room returns early and leaves owner and services untouched.
            set
            {
                if (value is Room room && furniture.BuildConditionV2.StateBoundData is MapStatePointDataV2 pointData)
                {
                    bool isInside = room.roomtype == roomType.inside;
                    foreach (MapStateBlockV2 stateBlock in pointData.data.Values)
                    {
                        if ((stateBlock.stateData.y & 1) > 0 && ((stateBlock.stateData.x & 1) > 0) != isInside)
                        {
                            return;
                        }
                    }
                }
                // Past the check, owner is replaced and services are rebuilt on every assignment,
                // including null or the same area. The new service is chosen before the old one is
                // unregistered.
                owner = value;
                OnOwnerChange?.Invoke(value);
                FacilityService oldService = service;
                service = null;
                serviceSlot = null;
                if (interactiveSlot != null)
                {
                    // Takes the first slot that does not disable service, whose type has an entry
                    // in slotServiceDict and that has no BuyItemEffect. The choice depends only on
                    // the slots, not on the area assigned.
                    foreach (InteractiveSlot slot in interactiveSlot)
                    {
                        if (slot && !slot.stateMask.HasFlag(InteractiveSlot.StateMask.DisableService) &&
                            Module<FacilityServiceModule>.Instance.slotServiceDict.TryGetValue(slot.Type.InteractiveSlotTypeID, out var slotService))
                        {
                            if (slot.interactiveFuncation == null || !slot.interactiveFuncation.Any(f => f is BuyItemEffect))
                            {
                                service = slotService;
                                serviceSlot = slot;
                                break;
                            }
                        }
                    }
                }
                // The old service is removed before the new one is added, so reassigning the same
                // service ends with it registered once.
                UnregisterService(oldService);
                RegisterService(service);
                // Re-registering the range-field and resource entries runs even when service did
                // not change, so moving between areas refreshes them.
                RegisterFakeService();
            }
        }

        public event Action<Area> OnOwnerChange;

        public float diagonal { get; private set; }

        public FurnitureState state
        {
            get => _state;
            set
            {
                _state = value;
                OnStateChange?.Invoke();
            }
        }

        public event Action OnStateChange;

        /// <summary>
        /// When the template has an override curve, quality is the input. Otherwise the fixed
        /// template property is returned.
        /// </summary>
        public OrganizationPorperty GetOrganizationPorperty()
        {
            if (PlaceableBase.organizationPorpertyOverwride != null)
            {
                return PlaceableBase.organizationPorpertyOverwride.Evaluate(quality);
            }
            return PlaceableBase.organizationProperty;
        }

        public float HP
        {
            get => hp;
            // The stored value is not clamped. Breaking happens only when HP drops to zero or
            // below on furniture that is not broken, not delete-protected, not wonder furniture,
            // and only while the broken-asset sub-module permits it. Each such break raises the
            // disaster module's broken counter by one.
            set
            {
                hp = value;
                // For example, HP = -5 on intact ordinary furniture triggers a break. Setting it
                // to -5 again afterwards does nothing, because isBroken is already true.
                if (hp < PlaceableBase.MaxHp && hp <= 0 && !isBroken && !furniture.disallowDelete && !furniture.isWonderFurniture &&
                    Module<MapModule>.Instance.brokenAssetSubModule.CanBreakSimpleFurniture())
                {
                    BreakableExtensions.Break(this);
                    Module<DisasterModule>.Instance.CurrentBrokenFurnitureNumber++;
                }
            }
        }

        /// <summary>
        /// Maps a ratio to a colour. Values below 0.2 give red and values below 0.5 give yellow.
        /// For example, 0.1 gives red, 0.3 gives yellow, and 0.5 exactly gives green.
        /// </summary>
        private static Color CalculateHpColor(float value)
        {
            if (value < 0.2f)
            {
                return Color.red;
            }
            if (value < 0.5f)
            {
                return Color.yellow;
            }
            return Color.green;
        }

        public PlaceableBase PlaceableBase { get; private set; }

        /// <summary>
        /// A cast, so it is null when the template is a PlaceableBase that is not a Furniture.
        /// </summary>
        public Furniture furniture => PlaceableBase as Furniture;

        public DynamicPorperty property = new DynamicPorperty();
        public List<GameItemInstance> AttacthItems = new List<GameItemInstance>();

        #endregion 字段与属性

        /// <summary>
        /// Records the ids and resolves the template. HP starts at the template's MaxHp.
        /// rangeFieldLayer is whatever layer the field module registers under the template's
        /// fakeService id, and it stays null when the id is missing or the layer is not a
        /// RangeFieldLayer.
        /// </summary>
        public FurnitureInstance(long templateId, long instanceId)
        {
            TempleteId = templateId;
            InstanceId = instanceId;
            if (Module<MapModule>.Instance.MapFurnitureSubModule.TryGetFurnitureTemplate(templateId, out var atdata))
            {
                PlaceableBase = atdata;
            }
            else
            {
                Debug.LogError($"找不到指定家具:{templateId}");
            }
            HP = PlaceableBase.MaxHp;
            Module<MapModule>.Instance.mapFieldModule.idDict.TryGetValue(furniture.fakeService, out var layer);
            rangeFieldLayer = layer as RangeFieldLayer;
        }

        /// <summary>
        /// Full placement path. It notifies the open build panel, copies the style selection, then
        /// runs Init, which spawns the object and writes map data.
        /// </summary>
        public FurnitureInstance(Vector3Int pos, long templateId, FourDirAxis dir, Vector3 size, long instanceId, int[] styleSelection) : this(templateId, instanceId)
        {
            if (UI_BuildMode_BasePanel.current)
            {
                UI_BuildMode_BasePanel.current.OnCreateFurniture(this);
            }
            if (styleSelection != null)
            {
                this.styleSelection = styleSelection.Select(t => t).ToArray();
            }
            Init(pos, dir, size);
        }

        /// <summary>
        /// The order matters. visable is set before spawning so the new object starts active.
        /// Spawning comes before SetMapData because assigning Owner there scans interactiveSlot.
        /// Build events then fire on a fully registered furniture.
        /// </summary>
        public void Init(Vector3Int pos, FourDirAxis dir, Vector3 size)
        {
            visable = true;
            this.pos = pos;
            this.dir = dir;
            this.size = size;
            PlaceFurnitureInstance();
            SetMapData();
            OnBuildAction();
            // HP is reset here too, so re-running Init on an existing instance restores full
            // health.
            HP = PlaceableBase.MaxHp;
            // Subscribes only when the template has a tick event. DeleteFurniture removes the
            // listener under the same condition, so the two stay paired.
            if (PlaceableBase.onTickEvent != null)
            {
                Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.AddListener(OnTickAction);
            }
        }

        /// <summary>
        /// Template-only instance: no ids, no scene object and no map data. Nothing here places it
        /// on the map.
        /// </summary>
        public FurnitureInstance(Furniture furniture)
        {
            PlaceableBase = furniture;
        }

        #region 生成 删除 移动 基础

        public void PlaceFurnitureInstance()
        {
            //已有实例先删除
            if (Furnitureinstance != null)
            {
                DeleteFurnitureInstance();
            }

            //实例化新家具
            Furnitureinstance = PlaceableBase.TakePrefabInstance(Owner);
            Furnitureinstance.SetActive(visable);
            //获取层级
            FloorManager floor = Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(pos.y);
            Furnitureinstance.transform.SetParent(floor.FurnitureGroup.transform);
            ResetInstanceTransform();

            interactiveSlot = Furnitureinstance.GetComponentsInChildren<InteractiveSlot>();
            behaviourList = new List<FurnitureBehaviour>();
            Furnitureinstance.GetComponentsInChildren(behaviourList);
            // Behaviours are initialised before the map sub-module is told about the placement, so
            // listeners see behaviours that already know their furniture.
            foreach (FurnitureBehaviour FurnitureBehaviour in behaviourList)
            {
                FurnitureBehaviour.Init(this);
            }

            Module<MapModule>.Instance.MapFurnitureSubModule.NotifyPlaceFurniture(this); //可以放下家具后
            Module<MapModule>.Instance.MapFurnitureSubModule.AddFurnitrueOctreeData(this);
            // Mapping the root and every child collider object to this instance lets a hit on any
            // collider find the furniture. DeleteFurnitureInstance removes the same keys.
            Module<MapModule>.Instance.MapFurnitureSubModule.Link[Furnitureinstance] = this; //添加家具链接
            // Both lists come from a pool and go back when their using blocks end, so references
            // to them must not outlive these blocks.
            using (CollectionPool.GetCollectionScope(out List<Bounds> boundsList))
            {
                List<BoxCollider> colliders;
                using (CollectionPool.GetCollectionScope(out colliders))
                {
                    Furnitureinstance.GetComponentsInChildren(colliders);

                    foreach (BoxCollider collider in colliders)
                    {
                        if (collider.gameObject != Furnitureinstance)
                        {
                            Module<MapModule>.Instance.MapFurnitureSubModule.Link[collider.gameObject] = this;
                        }
                        boundsList.Add(collider.bounds);
                    }
                }

                // When the root has a BoxCollider its box alone defines the bounds. The gathered
                // child bounds are used only when it does not.
                Furnitureinstance.TryGetComponent<BoxCollider>(out var collider2);
                UpdateBoundsAndWorldPos(collider2, boundsList);
            }

            if (interactiveSlot.Length != 0)
            {
                // Ensures each slot type has a list in SlotDic and stamps each slot with its owner
                // and array index. Adding the slots to those lists is left to
                // RegisterInteractiveSlots.
                for (int i = 0; i < interactiveSlot.Length; i++)
                {
                    InteractiveSlot slot = interactiveSlot[i];
                    //初始化数量记录
                    if (!Module<MapModule>.Instance.MapFurnitureSubModule.SlotDic.TryGetValue(
                            slot.Type.InteractiveSlotTypeID, out List<InteractiveSlot> slots))
                    {
                        slots = new List<InteractiveSlot>();
                        Module<MapModule>.Instance.MapFurnitureSubModule.SlotDic[slot.Type.InteractiveSlotTypeID] = slots;
                    }
                    slot.OwnerFurniture = this;
                    slot.index = i;
                }
            }

            RegisterInteractiveSlots(true);

            var isLoadingOrProcessArchive = GameLoadingManager.Instance.IsLoadingOrProcessArchive;
            // While an archive is loading, or when the template has no build animation, the
            // completion steps run at once. Otherwise the same steps run when the pooled animation
            // agent reports onPlayEnd.
            if (furniture.noBuildAnimation || isLoadingOrProcessArchive)
            {
                foreach (FurnitureBehaviour FurnitureBehaviour in behaviourList)
                {
                    FurnitureBehaviour.OnFurnitureSpawnAnimationEnd();
                }
                GenerateObstacle();
                if (furniture.useOverwridUpdateNavMeshFloor)
                {
                    // Each entry is an offset from the anchor floor. For example, pos.y = 2 with
                    // offsets {0, 1} rebuilds floors 2 and 3.
                    foreach (var fp in furniture.overwridUpdateNavMeshFloor)
                    {
                        Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(pos.y + fp, false, true);
                    }
                }
                else
                {
                    Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(pos.y, false, true);
                }
            }
            else
            {
                // Until onPlayEnd fires, behaviours have not seen the spawn end and the navmesh
                // has not been rebuilt for this furniture.
                GameObject instance = Module<MapModule>.Instance.MapFurnitureSubModule.pool.Spawn("FurnitureBuildAnimationAgent");
                spawnAnimation = instance.GetComponent<FurnitureBuildAnimationAgent>();
                spawnAnimation.SetData(this);
                spawnAnimation.onPlayEnd += delegate
                {
                    foreach (FurnitureBehaviour FurnitureBehaviour in behaviourList)
                    {
                        FurnitureBehaviour.OnFurnitureSpawnAnimationEnd();
                    }
                    GenerateObstacle();
                    if (furniture.useOverwridUpdateNavMeshFloor)
                    {
                        foreach (var fp in furniture.overwridUpdateNavMeshFloor)
                        {
                            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(pos.y + fp, false, true);
                        }
                    }
                    else
                    {
                        Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(pos.y, false, true);
                    }
                };
            }

            // On the first placement Owner is still null here, because Init calls SetMapData only
            // after this method returns.
            Owner?.AddFurniture(this);
        }

        /// <summary>
        /// Adds or removes every slot in its type's list, creating missing lists. Add does not
        /// check for an existing entry, so calls with true and false have to stay paired: placement
        /// and deletion, and breaking and repair.
        /// </summary>
        void RegisterInteractiveSlots(bool register)
        {
            if (interactiveSlot.IsNullOrEmpty()) return;
            foreach (var slot in interactiveSlot)
            {
                var slotsOfType = Module<MapModule>.Instance.MapFurnitureSubModule.SlotDic
                    .GetOrAddNew(slot.Type.InteractiveSlotTypeID);
                if (register) slotsOfType.Add(slot);
                else slotsOfType.Remove(slot);
            }
        }

        /// <summary>
        /// y is zeroed because the floor group provides height. For example, pos (3, 2, 5) gives
        /// local position (3, 0, 5), and the yaw comes from dir.
        /// </summary>
        public void ResetInstanceTransform()
        {
            Vector3 localPos = pos;
            localPos.y = 0;
            Furnitureinstance.transform.localPosition = localPos;
            Furnitureinstance.transform.localRotation = Quaternion.Euler(0, DirToolKit.FourDirAxistoEulerY(dir), 0);
            Furnitureinstance.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// The template's destroy event fires before the null check, so it runs even when no scene
        /// object exists. Unity destroys the object at the end of the frame, and the field keeps
        /// pointing at it.
        /// </summary>
        private void DeleteFurnitureInstance()
        {
            OnDestroyAction();
            if (Furnitureinstance == null) return;
            Module<MapModule>.Instance.MapFurnitureSubModule.RemoveFurnitrueOctreeData(this);
            Module<MapModule>.Instance.MapFurnitureSubModule.Link.Remove(Furnitureinstance);
            foreach (var item in Furnitureinstance.GetComponentsInChildren<BoxCollider>())
            {
                if (item.gameObject != Furnitureinstance)
                {
                    Module<MapModule>.Instance.MapFurnitureSubModule.Link.Remove(item.gameObject);
                }
            }

            RegisterInteractiveSlots(false);

            Object.Destroy(Furnitureinstance.transform.gameObject);
        }

        /// <summary>改变家具的位置 在地图上和逻辑上移动家具</summary>
        /// <param name="targetPos">新的位置</param>
        /// <param name="targetdir">新的朝向</param>
        public void MoveFurniture(Vector3Int targetPos, FourDirAxis targetdir)
        {
            if (interactiveSlot != null)
            {
                foreach (InteractiveSlot slot in interactiveSlot)
                {
                    if (slot != null)
                    {
                        slot.EndAllInteractive();
                    }
                }
            }

            if (isBroken)
            {
                if (Module<MapModule>.Instance.TryGetBlock(pos.x, pos.y, pos.z, out var oldBlock))
                {
                    oldBlock.SetBrokenFurniture(this, false);
                }
            }
            else if (behaviourList != null)
            {
                foreach (FurnitureBehaviour behaviour in behaviourList)
                {
                    if (behaviour)
                    {
                        behaviour.OnFurnitureBeforeMove();
                    }
                }
            }

            // Octree data and map data are removed while pos and dir still hold the old values.
            // Clearing after the assignment would erase the wrong cells.
            Module<MapModule>.Instance.MapFurnitureSubModule.RemoveFurnitrueOctreeData(this);
            ClearMapData();
            FloorManager floor = Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(targetPos.y);
            if (Furnitureinstance != null)
            {
                Furnitureinstance.transform.SetParent(floor.FurnitureGroup.transform);
                // Multiplying by (1, 0, 1) drops the floor height. For example, target (4, 1, 7)
                // becomes local (4, 0, 7) under floor 1's group.
                Furnitureinstance.transform.localPosition = (Vector3)(targetPos * new Vector3Int(1, 0, 1));
                Furnitureinstance.transform.localRotation =
                    Quaternion.Euler(0, DirToolKit.FourDirAxistoEulerY(targetdir), 0);
            }
            pos = targetPos;
            dir = targetdir;
            if (Furnitureinstance != null)
            {
                // Child colliders keep their link entries because the objects are the same. Only
                // the bounds are recomputed at the new transform.
                using (CollectionPool.GetCollectionScope(out List<Bounds> boundsList))
                {
                    List<BoxCollider> colliders;
                    using (CollectionPool.GetCollectionScope(out colliders))
                    {
                        Furnitureinstance.GetComponentsInChildren(colliders);
                        foreach (BoxCollider collider in colliders)
                        {
                            boundsList.Add(collider.bounds);
                        }
                    }
                    Furnitureinstance.TryGetComponent<BoxCollider>(out var collider2);
                    UpdateBoundsAndWorldPos(collider2, boundsList);
                }
            }
            // Adding the map data clears Owner and then picks it again from the areas at the new
            // cells, which rebuilds services for the new location.
            SetMapData();

            if (isBroken)
            {
                if (Module<MapModule>.Instance.TryGetBlock(pos.x, pos.y, pos.z, out var newBlock))
                {
                    newBlock.SetBrokenFurniture(this, true);
                }
            }
            else if (behaviourList != null)
            {
                foreach (FurnitureBehaviour behaviour in behaviourList)
                {
                    if (behaviour != null)
                    {
                        behaviour.OnFurnitureAfterMove();
                    }
                }
            }

            Module<MapModule>.Instance.MapFurnitureSubModule.AddFurnitrueOctreeData(this);
        }

        /// <summary>改变家具的合法性  删除逻辑和地图表现</summary>
        public void DeleteFurniture(bool calculateMoney = true, bool playAudio = true)
        {
            if (isDestory) return;
            if (PlaceableBase.onTickEvent != null)
            {
                Module<TimeModule>.Instance.TaskSubModule.TwentyMinutesEvent.RemoveListener(OnTickAction);
            }

            if (calculateMoney && !isBroken)
            {
                int sellPrice = furniture.GetSellPrice(this);
                // A positive price is recorded as a sale. A zero or negative price is recorded as
                // a removal and still passed to AddMoney.
                MoneyUseType useType = sellPrice > 0 ? MoneyUseType.SaleFurniture_Money : MoneyUseType.RemoveFurniture;
                //向玩家发钱
                Module<SchoolModule>.Instance.AddMoney(sellPrice, useType, null);
                // A showScore of -1 makes ShowSceneIconsOnModify show each organization property
                // as a loss, for example a property of 3 as -3.
                ShowSceneIconsOnModify(sellPrice, -1, null);
            }

            //移除家具链接
            Module<MapModule>.Instance.MapFurnitureSubModule.Link.Remove(Furnitureinstance);
            Module<MapModule>.Instance.MapFurnitureSubModule.GuidLink.Remove(InstanceId);
            Module<MapModule>.Instance.MapFurnitureSubModule.TypeDic[PlaceableBase.FurnitureType.FurnitureTypeID].Remove(this);

            // Behaviours hear about the destruction before the map sub-module is notified and
            // before their scene object is destroyed.
            foreach (var item in behaviourList)
            {
                item.OnFurnitureDestory();
            }

            Module<MapModule>.Instance.MapFurnitureSubModule.NotifyDestroyFurniture(this); //可以删除家具后

            //移除家具实例
            DeleteFurnitureInstance();
            if (Module<MapModule>.Instance.MapSelecterSubModule.selectTarget == this)
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
            }

            //清除数据
            ClearMapData();
            //标记类删除
            isDestory = true;
            //取消服务
            UnregisterService(service);
            UnregisterFakeService();
            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureChangedFlag.SetDirty();
            Module<MapModule>.Instance.MapFurnitureSubModule.OnFurnitureRemoveFlag.SetDirty();
            // Broken data is cleared last, after links and services are gone.
            if (isBroken)
            {
                BreakableExtensions.ClearBrokenData(this);
            }
        }

        /// <summary>
        /// Removes everything SetMapData added. InvokeAction is passed on to the areas'
        /// RemoveFurniture.
        /// </summary>
        public void ClearMapData(bool InvokeAction = true)
        {
            SetMapData(false, InvokeAction, null);
        }

        /// <summary>
        /// 根据家具 pad block 设置地图数据
        /// </summary>
        public void SetMapData(bool InvokeAction = true, Dictionary<Block, int> oldStateBuffer = null) => SetMapData(true, InvokeAction, oldStateBuffer);

        /// <summary>
        /// Returns when the requested direction equals mapDataAdded. Passing oldStateBuffer turns
        /// the call into a dry run. It records each touched block's previous State and resets
        /// mapDataAdded, so a later real call still goes through. In a dry run, window and
        /// wallpaper setters receive applyData as false.
        /// </summary>
        void SetMapData(bool add, bool InvokeAction, Dictionary<Block, int> oldStateBuffer)
        {
            if (add == mapDataAdded) return;
            mapDataAdded = add;
            // Blocks store 0 as the furniture id while the data is removed, which clears
            // MainFurniture, wallpaper, window and door marks.
            long instanceId = add ? InstanceId : 0L;
            bool applyData = oldStateBuffer == null;
            if (applyData)
            {
                // Owner is cleared before the cell loop so the areas under the new cells can
                // choose it fresh.
                if (add)
                {
                    Owner?.RemoveFurniture(this, InvokeAction);
                    Owner = null;
                }
            }
            if (!applyData)
            {
                mapDataAdded = false;
            }
            foreach (PadBlock padBlock in this.PlaceableBase.GetPadOccupy(size, dir))//相对格 局部坐标
            {
                //格子的索引经过计算去件到地图上得到实际格子
                PadBlock pb = padBlock;
                // Pad positions are rotated by dir and added to the anchor. Cells outside the map
                // yield a null block and are skipped.
                Vector3Int gridPos = pos + DirToolKit.RotateVector3Int(pb.Position, dir);
                //根据具体格子为家具占多个block构多个block

                var furnitureBlock = Module<MapModule>.Instance.GetBlock(
                    gridPos.x, gridPos.y, gridPos.z);
                if (furnitureBlock != null)
                {
                    oldStateBuffer?.TryAdd(furnitureBlock, furnitureBlock.State);
                    int padMask = (int)pb.PadMask;

                    // Carpets and ceilings swap the furniture bit for their own bit, so they never
                    // become a block's MainFurniture.
                    if (furniture.extraCondition.HasFlag(ExtraFurnitureCondition.IsCarpet))
                    {
                        padMask &= ~(int)BlockState.furnitrue;
                        padMask |= (int)BlockState.carpet;
                    }
                    else if (furniture.extraCondition.HasFlag(ExtraFurnitureCondition.IsCeiling))
                    {
                        padMask &= ~(int)BlockState.furnitrue;
                        padMask |= (int)BlockState.ceiling;
                    }

                    //使用标志位加法提高效率
                    if ((padMask & (int)BlockState.furnitrue) != 0 && applyData)
                    {
                        furnitureBlock.MainFurniture = instanceId;
                    }
                    if ((padMask & (int)BlockState.carpet) != 0 && applyData)
                    {
                        furnitureBlock.haveCarpet = add;
                    }
                    if ((padMask & (int)BlockState.ceiling) != 0 && applyData)
                    {
                        furnitureBlock.haveCeiling = add;
                    }

                    foreach (FourDirIndex fourDirIndex in ProjectSchoolNs.UtilitiesNs.EnumUtil<FourDirIndex>.values)
                    {
                        //方向d 是否需要设置墙纸
                        int mapDir = DirToolKit.FourDirToIndex3(DirToolKit.FourDirAdded(DirToolKit.ToDirAxis(fourDirIndex), dir));
                        if ((padMask & ((int)BlockState.wallPaper_N << (int)fourDirIndex)) != 0)
                        {
                            furnitureBlock.SetWallPaper(mapDir, instanceId, applyData);
                        }

                        //方向d 是否需要设置窗户
                        if ((padMask & ((int)BlockState.window_N << (int)fourDirIndex)) != 0)
                        {
                            // A window marks the shared edge on both blocks. The neighbour is the
                            // cell across the rotated side, and it gets the window on its opposite
                            // side.
                            Vector3Int anotherPos = gridPos + DirToolKit.DirVector(DirToolKit.FourDirAdded(dir, DirToolKit.ToDirAxis(fourDirIndex)));
                            var anotherBlock = Module<MapModule>.Instance.GetBlock(anotherPos.x, anotherPos.y, anotherPos.z);

                            if (anotherBlock != null)
                            {
                                oldStateBuffer?.TryAdd(anotherBlock, anotherBlock.State);
                                int anotherMapDir = DirToolKit.FourDirToIndex3(DirToolKit.FourDirAdded(DirToolKit.ToDirAxis(DirToolKit.Opposite(fourDirIndex)), dir));
                                furnitureBlock.SetWindow(mapDir, instanceId, applyData);
                                anotherBlock.SetWindow(anotherMapDir, instanceId, applyData);
                                if (applyData)
                                {
                                    // Removing the data sets transparency to 0, and the furniture
                                    // is added to or removed from the areas on both sides of the
                                    // edge.
                                    float transparency = add ? furniture.transparency : 0f;

                                    furnitureBlock.SetWindowTransparency(mapDir, transparency);
                                    anotherBlock.SetWindowTransparency(anotherMapDir, transparency);

                                    var i1a = Module<MapModule>.Instance.GetArea(anotherPos);
                                    var i2a = Module<MapModule>.Instance.GetArea(gridPos);
                                    if (add)
                                    {
                                        i1a?.AddFurniture(this, InvokeAction);
                                        i2a?.AddFurniture(this, InvokeAction);
                                    }
                                    else
                                    {
                                        i1a?.RemoveFurniture(this, InvokeAction);
                                        i2a?.RemoveFurniture(this, InvokeAction);
                                    }
                                }

                                // Door marks are written whether or not this is a dry run, using
                                // the same side pair as the window.
                                if (PlaceableBase.FurnitureType.isDoor)
                                {
                                    furnitureBlock.SetDoor((FourDirIndex)mapDir, instanceId);
                                    anotherBlock.SetDoor((FourDirIndex)anotherMapDir, instanceId);
                                }
                            }
                        }
                    }
                    //设置房间外墙(若填补墙不存在则用地板代替)
                    if (applyData)
                    {
                        if (add)
                        {
                            // Each enabled side cuts the wall on its rotated side. The y value of
                            // the mask is used when facing PositiveX or NegativeZ, and x
                            // otherwise. Removal resets each enabled side's cut to 0.
                            if (pb.WindowWallMaskID_N.Enable)
                            {
                                if (dir == FourDirAxis.PositiveX || dir == FourDirAxis.NegativeZ)
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.PositiveZ, dir)), pb.WindowWallMaskID_N.Value.y);
                                }
                                else
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.PositiveZ, dir)), pb.WindowWallMaskID_N.Value.x);
                                }
                            }
                            if (pb.WindowWallMaskID_E.Enable)
                            {
                                if (dir == FourDirAxis.PositiveX || dir == FourDirAxis.NegativeZ)
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.PositiveX, dir)), pb.WindowWallMaskID_E.Value.y);
                                }
                                else
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.PositiveX, dir)), pb.WindowWallMaskID_E.Value.x);
                                }
                            }
                            if (pb.WindowWallMaskID_S.Enable)
                            {
                                if (dir == FourDirAxis.PositiveX || dir == FourDirAxis.NegativeZ)
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.NegativeZ, dir)), pb.WindowWallMaskID_S.Value.y);
                                }
                                else
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.NegativeZ, dir)), pb.WindowWallMaskID_S.Value.x);
                                }
                            }
                            if (pb.WindowWallMaskID_W.Enable)
                            {
                                if (dir == FourDirAxis.PositiveX || dir == FourDirAxis.NegativeZ)
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.NegativeX, dir)), pb.WindowWallMaskID_W.Value.y);
                                }
                                else
                                {
                                    Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.NegativeX, dir)), pb.WindowWallMaskID_W.Value.x);
                                }
                            }
                        }
                        else
                        {
                            if (pb.WindowWallMaskID_N.Enable)
                            {
                                Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.PositiveZ, dir)), 0);
                            }
                            if (pb.WindowWallMaskID_E.Enable)
                            {
                                Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.PositiveX, dir)), 0);
                            }
                            if (pb.WindowWallMaskID_S.Enable)
                            {
                                Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.NegativeZ, dir)), 0);
                            }
                            if (pb.WindowWallMaskID_W.Enable)
                            {
                                Module<MapModule>.Instance.WallSubModule.SetWallCut(new GridTransform(gridPos, DirToolKit.FourDirAdded(FourDirAxis.NegativeX, dir)), 0);
                            }
                        }
                    }

                    //影响灯光和附近墙体显示
                    if (applyData)
                    {
                        // Lights add their intensity to each covered block when placed and
                        // subtract the same amount when removed, so the two cancel out.
                        if (furniture.isLight)
                        {
                            furnitureBlock.ModifyLightIntensity((add ? 1 : -1) * furniture.lightIntensity);
                        }
                        if (add)
                        {
                            // Ownership is resolved per cell. A room on a building pad does not
                            // replace a room that is not on a pad. Any room replaces a building,
                            // and a building is taken only while Owner is not a room.
                            var area = Module<MapModule>.Instance.GetArea(gridPos);
                            if (area is Room room)
                            {
                                if (room.isBuildingPad)
                                {
                                    if (Owner is Room roomTemp && !roomTemp.isBuildingPad)
                                    {
                                        continue;
                                    }

                                }
                                Owner = room;
                            }
                            else if (area is Building building)
                            {
                                if (!(Owner is Room))
                                {
                                    Owner = building;
                                }
                            }
                            else if (furnitureBlock.groundID is (1 or 2) && pb.PadGroundID != 0)
                            {
                                Module<MapModule>.Instance.SetGround(gridPos, pb.PadGroundID);
                            }
                        }
                        else if (furnitureBlock.groundID != 0 && pb.PadGroundID != 0)
                        {
                            Module<MapModule>.Instance.SetGround(gridPos, 1);
                        }
                    }
                }
            }

            // After the cells are written, the resolved Owner, the map collider, extra service
            // capacity, the purple-star flag and the range-field source are updated in the same
            // direction.
            if (applyData)
            {
                if (add)
                {
                    Owner?.AddFurniture(this, InvokeAction);
                    Module<MapModule>.Instance.MapCollider.AddFurniture(this);
                }
                else
                {
                    Owner?.RemoveFurniture(this, InvokeAction);
                    Module<MapModule>.Instance.MapCollider.RemoveCompoundAll(this);
                }
                ModifyAddtionalServiceCapcity(add);
                if (furniture.organizationProperty.LevelPoints > 0)
                {
                    Module<SchoolModule>.Instance.purpleStarUpdateFlag.SetDirty();
                }

                //更新服务资格布尔值
                if (Module<FacilityServiceModule>.Instance.furnitureRangeFieldDict.TryGetValue(furniture.Id, out _))
                {
                    Module<MapModule>.Instance.mapFieldModule.SetRangeFieldSource(pos, this, add);
                }
            }
        }

        /// <summary>
        /// Lazily yields the rotated occupied cells. It re-reads pos and dir on each enumeration,
        /// so results taken during a move can mix positions.
        /// </summary>
        public IEnumerable<Vector3Int> GetOccupy()
        {
            foreach (PadBlock padBlock in this.PlaceableBase.GetPadOccupy(size, dir))
            {
                yield return pos + DirToolKit.RotateVector3Int(padBlock.Position, dir);
            }
        }

        /// <summary>
        /// Appends without clearing the list, so callers pass an empty list or expect accumulation.
        /// </summary>
        public void GetOccupy(List<Vector3Int> points)
        {
            foreach (PadBlock padBlock in this.PlaceableBase.GetPadOccupy(size, dir))
            {
                points.Add(pos + DirToolKit.RotateVector3Int(padBlock.Position, dir));
            }
        }
        /// <summary>
        /// Appends only cells whose pad is marked as a hole, in the same rotated grid coordinates.
        /// </summary>
        public void GetPadHoleData(List<Vector3Int> points)
        {
            foreach (PadBlock padBlock in this.PlaceableBase.GetPadOccupy(size, dir))
            {
                Vector3Int gridPos = pos + DirToolKit.RotateVector3Int(padBlock.Position, dir);
                if (padBlock.PadHole)
                {
                    points.Add(gridPos);
                }
            }
        }

        /// <summary>
        /// Draws two lines that last two seconds. The green line rises one world unit from f. The
        /// blue line runs from t to the grid cell above t.
        /// </summary>
        public void DebugDrawRay(Vector3 f, Vector3 t)
        {
            //点是直接连接在地板的？不用乘初始高度
            Debug.DrawLine(TiledMapTransfrom.GridPosToworldPos(f), TiledMapTransfrom.GridPosToworldPos(f) + Vector3Int.up, Color.green, 2f);
            Debug.DrawLine(TiledMapTransfrom.GridPosToworldPos(t), TiledMapTransfrom.GridPosToworldPos(t + Vector3Int.up), Color.blue, 2f);
        }

        #endregion 生成 删除 移动 基础

        #region 选择和进出交互

        /// <summary>选择家具</summary>
        public void Select()
        {
            isSelect = true;
            if (Furnitureinstance == null) return;
            BoxCollider box = Furnitureinstance.GetComponent<BoxCollider>();
            if (box != null)
            {
                //创建碰撞盒 重置位置和大小方向
                Bounds bounds = new Bounds(box.center, box.size);
                Transform sTransform = GlobalToolsModule.instance.SelectBox;
                sTransform.gameObject.SetActive(true);
                //改变位置经行计算
                sTransform.SetParent(Furnitureinstance.transform);
                // Offsetting by half the size moves the box origin to the collider's minimum
                // corner in local space, after which localScale stretches it to the collider's
                // size.
                sTransform.localPosition = bounds.center - bounds.size / 2;
                sTransform.rotation = Furnitureinstance.transform.rotation;
                sTransform.localScale = bounds.size;
                sTransform.SetParent(Module<MapModule>.Instance.MapRootTrans);
                GlobalToolsModule.instance.SetSelectBoundColor(new Color(0, 1, 0, 0.3f));
            }
            // The service field is shown only when the displayed layer is already this furniture's
            // service.
            if (service && Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer == service)
            {
                Module<MapModule>.Instance.mapFieldModule.Show(this);
            }
        }

        /// <summary>取消选择家具</summary>
        public void DeSelect()
        {
            isSelect = false;
            Module<MapModule>.Instance.MapFurnitureSubModule.HideSelectBox();
        }

        /// <summary>鼠标进入家具</summary>
        public void OnOverTarget()
        {
            if (isDestory) return;
            if (!isSelect)
            {
                if (isDestory || !Furnitureinstance) return;
                BoxCollider box = Furnitureinstance.GetComponent<BoxCollider>();
                if (box != null)
                {
                    //创建碰撞盒 重置位置和大小方向
                    Bounds bounds = new Bounds(box.center, box.size);
                    Transform sTransform = GlobalToolsModule.instance.OverBox;
                    sTransform.gameObject.SetActive(true);
                    //改变位置经行计算
                    sTransform.SetParent(Furnitureinstance.transform);
                    sTransform.localPosition = bounds.center - bounds.size / 2;
                    sTransform.rotation = Furnitureinstance.transform.rotation;
                    sTransform.localScale = bounds.size;
                    sTransform.SetParent(Module<MapModule>.Instance.MapRootTrans);
                    GlobalToolsModule.instance.SetOverBoundColor(new Color(1, 1, 1, 0.2f));
                }
            }
            if (!InputModule.IsOnUI && GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.None && !draging && CanDrag)
            {
                CursorManager.Instance.CursorState = CursorNs.CursorState.PrepareCrawl;
            }
        }

        /// <summary>鼠标离开家具</summary>
        public void OnLeaveOverTarget()
        {
            // The hover box is always hidden. The cursor is reset only under the same conditions
            // in which OnOverTarget may have changed it.
            Module<MapModule>.Instance.MapFurnitureSubModule.HideOverBound();
            if (GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.None && CanDrag)
            {
                CursorManager.Instance.CursorState = CursorNs.CursorState.Default;
            }
        }

        public MapLayer SelectedType => MapLayer.Furniture;
        /// <summary>是否能够选中</summary>
        public bool canSelect
        {
            get
            {
                if (furniture.isWonderFurniture) return false;
                if (isRoomBroken && GlobalToolsModule.instance.currentBuilderType != GlobalToolsModule.BuilderType.ObjectDeleter)
                {
                    return false;
                }
                return true;
            }
        }
        public bool canOver => canSelect;

        #endregion 选择和进出交互

        #region 交互逻辑部分

        /// <summary>无法拿起,以同时多人交互</summary>
        public bool AllowInfiniteInteractive => furniture.AllowInfiniteInteractive;

        ///<summary>设置交互类型</summary>
        public InteractiveType InteractiveType => InteractiveType.Furniture;

        /// <summary>获取一个当前空余的交互槽 确定能否交互</summary>
        public bool CheckCanInteractive(CharacterBehaviour.InteractiveNode.InteractiveNodeBehaviour entity,
            string ToDoEnter, StringBuilder sb = null)
        {
            bool slot = false;
            foreach (var usageSlot in interactiveSlot)
            {
                if (usageSlot.Type.ToString() == ToDoEnter || usageSlot.gameObject.name == ToDoEnter)
                {
                    if (!usageSlot.isFull)
                    {
                        slot = true;
                        break;
                    }
                }
            }

            return !isDestory & slot;
        }

        /// <summary>开始交互</summary>
        public CharacterHosting StartInteract(
            CharacterBehaviour.InteractiveNode.InteractiveNodeBehaviour entity, string ToDoEnter, bool infiniteInteractive)
        {
            CharacterHosting hosting = new CharacterHosting(entity.CharacterEntity, entity);
            hosting.infiniteTime = infiniteInteractive;

            foreach (var usageSlot in interactiveSlot)
            {
                if (usageSlot.Type.ToString() == ToDoEnter || usageSlot.gameObject.name == ToDoEnter)
                {
                    if (!usageSlot.isFull)
                    {
                        usageSlot.StartInteractive(hosting);
                        hosting.CustonData.x = 1;
                        break;
                    }
                }
            }
            return hosting;
        }

        /// <summary>结束交互</summary>
        public void EndInteractive(CharacterHosting character)
        {
            if (character?.character == null) return;
            if (character.curSlot != null)
            {
                character.curSlot.EndInteractive(character);
            }
            if (character.node is not null)
            {
                character.node.finishIntractive = true;
            }
        }

        #endregion 交互逻辑部分

        #region 相机移动

        /// <summary>
        /// The view switches to the furniture's grid floor before the camera moves to the object's
        /// world position.
        /// </summary>
        public void Focus(float speed = 0.1f)
        {
            if (!Furnitureinstance) return;

            Vector3 groundPos = Furnitureinstance.transform.position;
            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(GridPosition.y);
            Module<CameraModule>.Instance.MainControl.MoveTo(groundPos, true);
        }

        /// <summary>底该家具位置即可</summary>
        public void FocusImmediately()
        {
            Vector3 groundPos = Furnitureinstance.transform.position;
            int gridY = Mathf.RoundToInt(groundPos.y / 2.5f);
            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(gridY);
            Module<CameraModule>.Instance.MainControl.MoveTo(groundPos, false);
        }

        #endregion 相机移动

        #region I_Object接发

        public float GetNoise()
        {
            // Returns the override's value when one is set; otherwise the template's noise value.
            if (GetNoiseOverwride != null)
            {
                return GetNoiseOverwride();
            }
            return PlaceableBase.augmentnoise;
        }

        /// <summary>
        /// Fire intensity is added first. If override delegates exist their results replace the
        /// template temperature. For example, fire 3 with overrides returning 2 and 4 gives 9,
        /// while fire 3 without overrides gives 3 plus the template value.
        /// </summary>
        public float GetTemperature()
        {
            float fireValue = 0;
            if (Module<DisasterModule>.Instance.FireModule.hasFire && Module<DisasterModule>.Instance.FireModule.fires.TryGetValue(
                    this, out FireAgent fire))
            {
                fireValue += fire.fireIntensity;
            }
            if (GetTemperatureOverwride != null)
            {
                foreach (Delegate d in GetTemperatureOverwride.GetInvocationList())
                {
                    if (d is Func<float> func)
                        fireValue += func();
                }
                return fireValue;
            }
            return fireValue + PlaceableBase.augmenttTmperature;
        }

        public double GetBrightness()
        {
            if (GetBrightnessOverwride != null)
            {
                return GetBrightnessOverwride();
            }
            return PlaceableBase.AugmentBright;
        }

        #endregion I_Object接发

        #region 调试部分

        public void DebugMode(bool mode)
        {
            debug = mode;
        }

        public bool GetDebug()
        {
            return debug;
        }

        #endregion 调试部分

        #region 右键指令分配 相关函数区

        /// <summary>
        /// Appends to the caller's collection without clearing it. Template command ids come first,
        /// skipping ids with no config or a null command, then behaviours that provide commands.
        /// </summary>
        public void GetCommands(ICollection<Command> commands)
        {
            if (PlaceableBase != null)
            {
                var idList = PlaceableBase.CommandIds;
                if (idList != null && idList.Count > 0)
                {
                    foreach (long commandId in PlaceableBase.CommandIds)
                    {
                        if (Module<CharacterCommandModule>.Instance.CharacterCommandConfigDict.TryGetValue(
                            commandId, out var commandConfig) && commandConfig.Command != null)
                        {
                            commands.Add(commandConfig.Command);
                        }
                    }
                }
            }
            foreach (var behaviour in behaviourList)
            {
                if (behaviour is ICommandProvider provider)
                {
                    provider.GetCommands(commands);
                }
            }
        }

        /// <summary>
        /// The executing character gets this furniture and its grid world position as named memory
        /// links before its behaviour group starts.
        /// </summary>
        void ICharacterCommandExecutor.Executor(CharacterEntity executor, Command command)
        {
            command.OnTriggerCommand?.Invoke();
            var tempData = new MemoryLink[]
            {
                new MemoryLink(this, "CommandTarget"),
                new MemoryLink(worldPos, "CommandTargetPosition")
            };
            executor.AddBehaviourGroup(command.ExecutBehaviour, tempData);
        }

        #endregion 右键指令分配 相关函数区

        #region 家具逻辑

        public void OnBuildAction()
        {
            PlaceableBase.onBuildEvent?.Invoke(this);
        }

        public void OnTickAction()
        {
            PlaceableBase.onTickEvent?.Invoke(this);
        }

        public void OnDestroyAction()
        {
            PlaceableBase.onDestoryEvent?.Invoke(this);
        }

        public bool IsDestroy => isDestory;

        #endregion 家具逻辑

        #region 接口

        public FacilityService service { get; private set; }
        public RangeFieldLayer rangeFieldLayer { get; private set; }
        /// <summary>
        /// Unity object truthiness decides: a live service wins, and otherwise the range-field
        /// layer from the constructor is used.
        /// </summary>
        public MapFieldLayer layer => service ? service : rangeFieldLayer;
        /// <summary>
        /// A positive template override wins. Otherwise the layer's range is used, and 0 when there
        /// is no layer. For example, override 0 with a layer range of 6 gives 6.
        /// </summary>
        public float range => ((furniture?.overrideServiceRange ?? 0) > 0) ? furniture.overrideServiceRange : (layer?.range ?? 0);
        public bool CanPushBag => furniture.GameItemId != 0;

        public int capacity => furniture.serviceCapacity; //0表示自动计算

        /// <summary>
        /// Removes this furniture from the range-field layer and from the resource runtime data as
        /// provider and consumer. GetValueOrDefault with ?. skips resource types that have no
        /// runtime entry.
        /// </summary>
        void UnregisterFakeService()
        {
            if (rangeFieldLayer)
            {
                rangeFieldLayer.TryRemoveSource(this);
            }
            Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData.GetValueOrDefault(furniture.provideResourceType)?.SetFurniture(this, true, false);
            Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData.GetValueOrDefault(furniture.consumeResourceType)?.SetFurniture(this, false, false);
        }

        void RegisterFakeService()
        {
            // Removing before adding keeps repeated Owner assignments from registering the source
            // twice.
            if (rangeFieldLayer)
            {
                rangeFieldLayer.TryRemoveSource(this);
                rangeFieldLayer.TryAddSource(this);
            }
            Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData.GetValueOrDefault(furniture.provideResourceType)?.SetFurniture(this, true, true);
            Module<MapModule>.Instance.mapFieldModule.furnitureResourceRuntimeData.GetValueOrDefault(furniture.consumeResourceType)?.SetFurniture(this, false, true);
        }
        /// <summary>
        /// Pairs service registration with extra capacity. RegisterService still refuses broken
        /// furniture and unavailable facilities.
        /// </summary>
        public void EnableService()
        {
            RegisterService(service);
            ModifyAddtionalServiceCapcity(true);
        }

        public void DisableService()
        {
            UnregisterService(service);
            ModifyAddtionalServiceCapcity(false);
        }

        public void ModifyAddtionalServiceCapcity(bool add)//地图数据层
        {
            // Removal goes through whenever the template adds capacity. Adding needs intact
            // furniture in a room with an available facility. When that facility's organization
            // has a store module, one of its slots must offer the target service.
            if (furniture.addCapacityToService <= 0) return;
            if (!add)
            {
                Module<FacilityServiceModule>.Instance.ModifyCapacity(this, false);
                return;
            }
            if (isBroken) return;
            if (owner is not Room room) return;
            if (room.facility == null) return;
            if (!room.facility.IsServiceAvailable) return;
            if (room.facility.organization && room.facility.organization.TryGetModule<SchoolStoreModule>(out var module) && module.slots.All(
                    s => s.service?.Id != furniture.addCapacityToService))
            {
                return;
            }
            Module<FacilityServiceModule>.Instance.ModifyCapacity(this, true);
        }

        /// <summary>
        /// Nothing is registered while broken or while the owning room's facility is unavailable.
        /// The public toilet service registers the furniture as a source for both the male and
        /// female toilet services instead.
        /// </summary>
        public void RegisterService(FacilityService service)
        {
            if (isBroken) return;
            if (owner is Room room && room.facility != null && !room.facility.IsServiceAvailable) return;
            if (service)
            {
                var config = Module<FacilityServiceModule>.Instance.Config;
                if (service == config.publicToilet)
                {
                    config.maleToilet.TryAddSource(this);
                    config.femaleToilet.TryAddSource(this);
                }
                else
                {
                    service.TryAddSource(this);
                }
            }
        }

        /// <summary>
        /// Mirrors RegisterService without the broken or availability checks, so removal goes
        /// through in every state.
        /// </summary>
        private void UnregisterService(FacilityService service)//处理场景和地图数据
        {
            if (service)
            {
                var config = Module<FacilityServiceModule>.Instance.Config;
                if (service == config.publicToilet)
                {
                    config.maleToilet.TryRemoveSource(this);
                    config.femaleToilet.TryRemoveSource(this);
                }
                else
                {
                    service.TryRemoveSource(this);
                }
            }
        }

        public IEnumerable<Vector3Int> GetInitialGrids()
        {
            return GetOccupy();
        }

        #endregion 接口

        #region 移动家具

        /// <summary>
        /// A drag starts only with no builder tool and the pointer off the UI. Furniture in a
        /// facility room clears the selection and cannot be selected on its own. Otherwise the
        /// inspector is cleared and this furniture becomes the selection.
        /// </summary>
        public void BeginDrag(Vector3 screenPos)
        {
            if (!InputModule.IsOnUI && GlobalToolsModule.instance.currentBuilderType == GlobalToolsModule.BuilderType.None)
            {
                draging = true;
                draggingTime = 0;
            }
            if (Owner is Room { facility: not null })
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
                return;//不允许单独拖拽
            }
            ObjectInspectorPanel.Instance.SetData(null);
            Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(this);
        }

        public void Draging(Vector3 screenPos)
        {
            //判断是拖拽还是点击
            if (draging)
            {
                // The mover starts once, on the frame the held time first passes 0.5 s. For
                // example, 0.48 then 0.51 starts it, and later frames see pre above 0.5 and
                // return. Releases before that count as clicks.
                float pre = draggingTime;
                draggingTime += Time.unscaledDeltaTime;
                if (draggingTime <= 0.5f || pre > 0.5f)
                {
                    return;
                }
                GlobalToolsModule.furnitureMover.SetData(this);
                GlobalToolsModule.furnitureMover.StartBuild();
            }
        }

        public void EndDrag(Vector3 screenPos)
        {
            draging = false;
        }

        public Vector3 GetPosition()
        {
            if (WorldPosWithCollider.Enable) return WorldPosWithCollider.Value;
            return worldPos;
        }

        /// <summary>
        /// Money goes to the facility owner when the room belongs to a mapped facility that has
        /// one. Otherwise the school is charged or paid and a money icon appears for non-zero
        /// amounts.
        /// </summary>
        public void EffectMoney(int moneyCost, MoneyUseType useType)
        {
            bool isFacilityProsperity = false;
            if (Owner is Room room && Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(room, out var mf))
            {
                var owner = mf.Owner;
                if (owner != null)
                {
                    owner.EffectMoney(moneyCost, useType);
                    isFacilityProsperity = true;
                }
            }
            if (!isFacilityProsperity)
            {
                Module<SchoolModule>.Instance.AddMoney(moneyCost, useType);
                if (moneyCost != 0)
                {
                    SceneIconElementGroup.CreateIconCount("money", moneyCost, this, "event:/Receiving/MoneyStudents",
                        ColorPlatteUtil.GetColorByMoneyCount);
                }
            }
        }

        /// <summary>
        /// Property icons appear only for furniture in facility rooms and only when showScore is
        /// non-zero.
        /// </summary>
        public void ShowSceneIconsOnModify(int money, int showScore, Furniture oldFurniture = null)
        {
            if (money != 0)
            {
                SceneIconElementGroup.CreateIconCount("money", money, this, "event:/Receiving/MoneyStudents",
                    ColorPlatteUtil.GetColorByMoneyCount);
            }
            using (CollectionPool.GetCollectionScope(out List<string> keys))
            {
                using (CollectionPool.GetCollectionScope(out List<float> values))
                {
                    if (showScore != 0)
                    {
                        if (Owner is Room { facility: not null })
                        {
                            I_FollowableTarget followableTarget = this;
                            foreach (var part in GetOrganizationPorperty())
                            {
                                float value;
                                // With an old template the shown value is the change from its
                                // property. Otherwise each property is scaled by showScore. For
                                // example, a part of 4 with showScore -1 shows -4, and near-zero
                                // results are dropped.
                                if (oldFurniture)
                                {
                                    value = part.Value - oldFurniture.organizationProperty[part.Type];
                                }
                                else
                                {
                                    value = part.Value * showScore;
                                }
                                if (!Mathf.Approximately(value, 0))
                                {
                                    keys.Add(part.Type.ToString());
                                    values.Add(value);
                                }
                            }
                            // When a money icon is also shown, the property icons are shifted
                            // along the camera's up direction flattened to the ground so the two
                            // groups do not overlap.
                            if (money != 0)
                            {
                                //位置需要偏移
                                var up = Module<CameraModule>.Instance.CurrentControl.Camera.transform.up;
                                Vector3 flatUp = up.SetY(0f);
                                followableTarget = new Vector3Agent(followableTarget.GetPosition() + flatUp.normalized);
                            }

                            SceneIconElementGroup.CreateMutlipleIconCount(keys, values, followableTarget, null, ColorPlatteUtil.GetColorByMoneyCount);
                        }
                    }
                }
            }
        }
        #endregion

        #region 背包商店管理相关
        public void AddToBag()
        {
            Module<MapModule>.Instance.MapFurnitureSubModule.AddToBag(this);
        }

        public override string ToString()
        {
            return $"{furniture.FurnitureNameI18n.Value}, {InstanceId}, {pos}";
        }
        public Bounds GetBounds()
        {
            return bounds;
        }
        /// <summary>
        /// The root collider's box, transformed to world space, becomes the bounds. Its centre at
        /// floor height becomes the collider position. Without it, the child bounds are merged
        /// starting from the worldPos point, so worldPos is always inside. With neither, the bounds
        /// are an empty box at worldPos.
        /// </summary>
        void UpdateBoundsAndWorldPos(BoxCollider collider, List<Bounds> boundsList)
        {
            WorldPosWithCollider.Enable = false;
            if (collider != null)
            {
                Transform colliderTransform = collider.transform;
                bounds = new Bounds(colliderTransform.TransformPoint(collider.center), colliderTransform.TransformVector(collider.size));

                WorldPosWithCollider.Enable = true;
                WorldPosWithCollider.Value = collider.transform.TransformPoint(collider.center).SetY(worldPos.y);
            }
            else if (boundsList != null && boundsList.Count > 0)
            {
                Vector3 _worldPos = worldPos;
                bounds = new Bounds(_worldPos, Vector3.zero);
                foreach (Bounds childBounds in boundsList)
                {
                    // The child bounds are already in world space and are merged as they are.
                    bounds.Encapsulate(childBounds);
                }
            }
            else
            {
                bounds = new Bounds(worldPos, Vector3.zero);
            }
        }
        #endregion

        #region 防破损
        public BoxCollider haldWalkCollider { get; private set; }
        /// <summary>
        /// Needs a scene object with a root BoxCollider. Carpets and ceilings matched as exact enum
        /// values, and types listed as non-obstacles, stop before any obstacle data. So does a
        /// template whose pads carry no furniture bit.
        /// </summary>
        public void GenerateObstacle()
        {
            if (!Furnitureinstance) return;
            if (!Furnitureinstance.TryGetComponent<BoxCollider>(out var collider)) return;
            if (furniture.canSelectPenetrate)
            {
                // Penetrable furniture gets its diagonal even when a later check exits, since
                // selection through it needs the size.
                CalculateDiagonal(collider);
            }
            var config = Framework.ConfigMgr.GetConfig<FurnitureSubModuleConfig>();
            if (furniture.extraCondition is ExtraFurnitureCondition.IsCarpet or ExtraFurnitureCondition.IsCeiling || config.nonObstacles.Contains(furniture.FurnitureType.FurnitureTypeID))
            {
                return;
            }

            if (!furniture.PadOccupy.Any(pb => pb.PadMask.HasFlag(BlockState.furnitrue))) return;
            CalculateDiagonal(collider);
            // The collider is stored as the walk obstacle only when the template allows a navmesh
            // obstacle.
            if (furniture.noNavmeshObstacle) return;
            haldWalkCollider = collider;
        }
        /// <summary>
        /// Scales the collider size by the world scale and takes the length. For example, size (1,
        /// 2, 2) at scale 1 gives 3.
        /// </summary>
        void CalculateDiagonal(BoxCollider collider)
        {
            var scale = Vector3.Scale(collider.size, Furnitureinstance.transform.lossyScale);
            diagonal = scale.magnitude;
        }
        /// <summary>
        /// Returns the first behaviour of type T in list order, which follows the prefab's child
        /// order.
        /// </summary>
        public bool TryGetBehaviour<T>(out T behaviour)where T : FurnitureBehaviour
        {
            foreach (FurnitureBehaviour furnitureBehaviour in behaviourList)
            {
                if(furnitureBehaviour is T t)
                {
                    behaviour = t;
                    return true;
                }
            }
            behaviour = default;
            return false;
        }
        #endregion

        #region 损坏与修理

        public bool canBreak => !furniture.cannotBreak && !furniture.isWonderFurniture;

        public bool isBroken { get; set; }

        public bool isRoomBroken { get; private set; }

        public RepairBalloon repairBalloon { get; set; }

        public int GetRepairPrice()
        {
            return furniture.GetRepairPrice();
        }

        /// <summary>
        /// Breaking swaps in broken materials, drops the slots from the slot lists and disables the
        /// service. Repair reverses these, clears the room-broken mark and spawns smoke. Both
        /// update the room's furniture list and rebuild the navmesh on this floor.
        /// </summary>
        void IBreakable.OnSetBrokenState(bool broken)
        {
            if (Furnitureinstance != null)
            {
                SetMaterial(broken);
            }
            RegisterInteractiveSlots(!broken);
            state = broken ? FurnitureState.Broken : FurnitureState.Normal;
            if (broken)
            {
                foreach (FurnitureBehaviour behaviour in behaviourList)
                {
                    behaviour.OnFurnitureBreak();
                }
                DisableService();
            }
            else
            {
                foreach (FurnitureBehaviour behaviour in behaviourList)
                {
                    behaviour.OnFurnitureRepair();
                }
                EnableService();
                isRoomBroken = false;
                GlobalToolsModule.furnitureBuilderV2.SpawnSmoke(this);
            }
            if (owner is Room room)
            {
                room.OnFurnitureListChanged?.Invoke();
            }
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(floor, false, true);
        }

        /// <summary>
        /// isRoomBroken is set before breaking so SetMaterial picks the facility-broken material.
        /// Furniture that is already broken only has that material applied again. In both cases it
        /// leaves the broken-furniture list and loses its repair balloon.
        /// </summary>
        public void BreakWithRoom()
        {
            if (!canBreak) return;
            isRoomBroken = true;
            if (isBroken)
            {
                SetMaterial(true);
            }
            else
            {
                BreakableExtensions.Break(this);
            }
            Module<MapModule>.Instance.brokenAssetSubModule.brokenFurnitures.Remove(this);
            BreakableExtensions.RemoveBalloon(this);
        }

        /// <summary>
        /// Renderer.materials returns an array copy, so the edited array is assigned back. Repair
        /// pairs renderers with the prefab's renderers by child index and copies as many as both
        /// have.
        /// </summary>
        private void SetMaterial(bool broken)
        {
            Renderer[] renderers = Furnitureinstance.GetComponentsInChildren<Renderer>();
            if (broken)
            {
                var disasterConfig = Module<DisasterModule>.Instance.Config;
                Material brokenMat = isRoomBroken ? disasterConfig.FurnitureMatInBrokenFacility : disasterConfig.BrokenFurnitureMat;
                foreach (Renderer renderer in renderers)
                {
                    Material[] materials = renderer.materials;
                    Helpers.InitValue(materials, brokenMat);
                    renderer.materials = materials;
                }
                return;
            }
            Renderer[] prefabRenderers = furniture.prefab.GetComponentsInChildren<Renderer>();
            int count = Mathf.Min(renderers.Length, prefabRenderers.Length);
            for (int i = 0; i < count; i++)
            {
                renderers[i].materials = prefabRenderers[i].sharedMaterials;
            }
        }

        /// <summary>
        /// Passes the replaced furniture to each behaviour so it can carry state across the
        /// level-up.
        /// </summary>
        public void OnLevelUpFrom(FurnitureInstance oldFurniture)
        {
            foreach (FurnitureBehaviour behaviour in behaviourList)
            {
                behaviour.OnFurnitureLevelUp(oldFurniture);
            }
        }

        /// <summary>
        /// Appends one box per BoxCollider in the hierarchy. Each box uses the collider's local
        /// centre and size, rotated by dir and offset by the anchor cell's local position, and does
        /// not include the transforms of child objects.
        /// </summary>
        public void GetGridBounds(List<Bounds> collection)
        {
            using (CollectionPool.GetCollectionScope(out List<BoxCollider> colliders))
            {
                if (Furnitureinstance)
                {
                    Furnitureinstance.GetComponentsInChildren(colliders);
                }
                foreach (BoxCollider collider in colliders)
                {
                    Bounds gridBounds = new Bounds(
                        TiledMapTransfrom.GridPosToLocalPos((Vector3)pos) + DirToolKit.RotateVector3(collider.center, dir),
                        DirToolKit.RotateVector3(collider.size, dir));
                    collection.Add(gridBounds);
                }
            }
        }

        #endregion
    }
}
