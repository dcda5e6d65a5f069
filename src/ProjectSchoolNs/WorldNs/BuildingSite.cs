/*
 * Represents a construction site on the map. Its cells are either new ground (occupy) or existing
 * building cells being rebuilt (pointsToReplace). Adding or removing cells updates the map area,
 * the ground flag, the foundation drawer, the scaffolds and the replaceDict of the linked
 * building. Each cell change also moves the site's centre, which sets the 3D position and volume
 * of the looping audio. Update advances progress until it reaches 1. BuildComplete then destroys
 * the site, gives the player a refund for the rebuilt cells, and hands every cell to MapModule as
 * building points.
 */
using FMOD.Studio;
using FMODUnity;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.Map.Object;
using Zennerix.Procedural;
using Newtonsoft.Json;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace ProjectSchoolNs.WorldNs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BuildingSite : Area, I_FollowableTarget, IDestroyable
    {
        public Building building;
        readonly ProceduralRenderer groundBaseDrawer;
        /// <summary>
        /// The drawer's "Bound" list. Cells with y 0 are added to or removed from it, and the
        /// drawer is then redrawn.
        /// </summary>
        List<Vector3Int> groundBasePoints;
        readonly SceneIconElementGroup progressIcon;
        /// <summary>
        /// 地图上替换的格子点
        /// </summary>
        [JsonProperty]
        public readonly List<Vector3Int> pointsToReplace = new List<Vector3Int>();
        public BuildingStyleV2 style;
        [JsonProperty]
        public float progress { get; private set; }
        /// <summary>
        /// One scaffold per cell, keyed by grid position. Only cells that pass the parity test in
        /// AddScaffold get one.
        /// </summary>
        readonly Dictionary<Vector3Int, BuildingStaging> scaffolds = new Dictionary<Vector3Int, BuildingStaging>();
        /// <summary>
        /// 已经完成
        /// </summary>
        bool finished;
        EventInstance audio;
        Vector3 center;
        public bool IsDestroy { get; private set; }
        public override bool haveWall => false;
        /// <summary>
        /// Replace makes Json.NET build a new list and pass it to the setter. AddAreaPoints then
        /// registers every loaded cell with the map, instead of only filling the list.
        /// </summary>
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        List<Vector3Int> serializableOccupy { get { return occupy; } set { AddAreaPoints(value); } }
        public bool isEmpty => occupy.Count + pointsToReplace.Count == 0;
        /// <summary>
        /// Before any progress the buy price is used, otherwise the sell price, and either is
        /// divided by 4; a buy price of 400 gives 100.
        /// </summary>
        public int sellPrice => (progress > 0 ? style.GetSellPrice : style.GetBuyPrice) / 4;

        [JsonConstructor]
        public BuildingSite() : base(0)
        {
            instanceId = Utilities.NewUniqueLongId();
            Module<MapModule>.Instance.AreaSubModule.RegisterArea(this);
            Module<MapModule>.Instance.BuildingSubModule.RegisterBuildingSite(this);
            groundBaseDrawer = ObjectTable.GetGameObjectDataInstanceComponment<ProceduralRenderer>("BuildingFoundation");
            groundBaseDrawer.transform.SetParent(Module<MapModule>.Instance.MapRootTrans);
            groundBaseDrawer.transform.ResetTRS();
            groundBasePoints = groundBaseDrawer.porperty.GetPorpertyValue<List<Vector3Int>>("Bound");
            progressIcon = SceneIconElementGroup.CreateSlider("Building", new Vector2(0, 1), 10, this, null, null, Vector3.up * 2f);
            audio = RuntimeManager.CreateInstance(BuildingStyleTable.globalConfig.buildingSiteAudio);
            audio.start();
            // The audio is started and then paused at once, so RefreshAudioPause only has to
            // toggle the pause.
            audio.setPaused(true);
        }
        [JsonProperty]
        int serializableStyleID { get { return style.ID; } set { style = BuildingSubModule.GetBuildingStyleById(value); } }
        /// <summary>
        /// Loaded replace points are in the list without their side effects. The list is copied and
        /// cleared, then re-added, so each point gets its scaffold and replaceDict entry. The copy
        /// is needed because AddReplacePoints appends to the same list.
        /// </summary>
        public void AfterDeserialize()
        {
            UpdateProgress();
            if (pointsToReplace.Count > 0)
            {
                var old = pointsToReplace.ToArray();
                pointsToReplace.Clear();
                AddReplacePoints(old);
            }
        }
        public override string GetName()
        {
            return "建筑工地 " + building.BuildingName;
        }
        public override MapLayer SelectedType => MapLayer.none;
        public void RefreshAudioPause(bool paused)
        {
            audio.setPaused(paused);
        }
        public void Update()
        {
            // The increment is game delta time × BuildSpeed ÷ buildingTimeFactor. With speed 2,
            // factor 100 and a delta of 0.5, progress rises by 0.01 per call.
            progress += Module<TimeModule>.Instance.GameDeltaTime * style.BuildSpeed / Module<MapModule>.Instance.BuildingSubModule.buildingTimeFactor;
            if (progress >= 1)
            {
                BuildComplete();
            }
            else
                UpdateProgress();
        }
        void UpdateProgress()
        {
            SceneIconElementGroup.UpdateSlider(progressIcon, "Building", new Vector2(progress, 1), 10);
            foreach (var item in scaffolds.Values)
            {
                item.SetProgress(progress);
            }
        }
        public void BuildComplete()
        {
            finished = true;
            // Destroy clears the map data and scaffolds first, so the cells are free before
            // AddBuildingPoints claims them.
            Destroy();
            if (pointsToReplace.Count > 0)
            {
                occupy.AddRange(pointsToReplace);
                int refund = 0;
                // 翻新退换差价
                foreach (var p in pointsToReplace)
                {
                    // The refund is a quarter of the sell price of the style already built on each
                    // rebuilt cell, summed over all of them.
                    refund += building.styleDict[p].GetSellPrice / 4;
                }
                Module<SchoolModule>.Instance.AddMoney(refund, MoneyUseType.Build);
                SceneIconElementGroup.CreateIconCount("money", refund,
                    new Vector3Agent(TiledMapTransfrom.GridPosToworldPos(pointsToReplace.Average())), "event:/Receiving/MoneyStudents", ColorPlatteUtil.GetColorByMoneyCount);
            }
            foreach (var p in occupy)
            {
                // Random.Range with ints returns 0 to 19, so each cell has a 1-in-20 chance of a
                // smoke effect.
                if (Random.Range(0, 20) <= 0)
                {
                    GlobalToolsModule.mapObjectDeleter.pool.Spawn("Smoke").transform.position = TiledMapTransfrom.GridPosToworldPos(p);
                }
            }
            Module<MapModule>.Instance.AddBuildingPoints(building, occupy, style, true);
            Singleton<AudioManager>.Instance.PlayOneShot(GlobalToolsModule.buildingBuilder.Audio_OnBuildBuilding);
        }
        /// <summary>
        /// Every given point is appended without a duplicate check, so the returned count equals
        /// the input size. Ground cells (y 0) get ground value 0 and a foundation tile.
        /// </summary>
        public override int AddAreaPoints(IList<Vector3Int> points)
        {
            int count = 0;
            bool changed = false;
            foreach (var item in points)
            {
                occupy.Add(item);
                count++;
                SetMapData(item, true);
                if (item.y == 0)
                {
                    groundBasePoints.Add(item);
                    Module<MapModule>.Instance.SetGround(item, 0);
                    changed = true;
                }
            }
            if (changed)
                groundBaseDrawer.UpdateInstance(true);
            OnOccupyChange();
            return count;
        }
        /// <summary>
        /// Only points actually found are counted. A cell is looked for in occupy first and then
        /// among the replace points. Ground cells get ground value 1 again.
        /// </summary>
        public override int RemoveAreaPoints(IList<Vector3Int> points)
        {
            int count = 0;
            bool changed = false;
            foreach (var item in points)
            {
                if (occupy.Remove(item))
                {
                    count++;
                    SetMapData(item, false);
                    if (item.y == 0)
                    {
                        groundBasePoints.Remove(item);
                        Module<MapModule>.Instance.SetGround(item, 1);
                        changed = true;
                    }
                }
                else if (pointsToReplace.Remove(item))
                {
                    count++;
                    SetReplaceData(item, false);
                }
            }
            if (changed)
                groundBaseDrawer.UpdateInstance(true);
            OnOccupyChange();
            return count;
        }
        public void AddReplacePoints(IEnumerable<Vector3Int> points)
        {
            foreach (var item in points)
            {
                pointsToReplace.Add(item);
                SetReplaceData(item, true);
            }
            OnOccupyChange();
        }
        public void RemoveReplacePoint(Vector3Int point)
        {
            pointsToReplace.Remove(point);
            SetReplaceData(point, false);
            OnOccupyChange();
        }
        /// <summary>
        /// Empties both lists. A caller who wants to restore must copy occupy and pointsToReplace
        /// before this call and pass the copies to RevertPass2.
        /// </summary>
        public void RevertPass1()
        {
            RemoveAreaPoints(occupy.ToArray());
            foreach (var p in pointsToReplace)
            {
                SetReplaceData(p, false);
            }
            pointsToReplace.Clear();
        }
        public void RevertPass2(IList<Vector3Int> originalOccupy, IList<Vector3Int> originalReplace)
        {
            AddAreaPoints(originalOccupy);
            AddReplacePoints(originalReplace);
        }
        public void CancelAndDestroy()
        {
            // Destroy leaves ground values untouched, so a cancelled site resets its ground cells
            // here. BuildComplete does not do this, because the building takes the cells over.
            foreach (var point in occupy)
            {
                if (point.y == 0)
                    Module<MapModule>.Instance.SetGround(point, 1);
            }
            Destroy();
        }
        public void Destroy()
        {
            // Guards against a second call, for example CancelAndDestroy after BuildComplete,
            // which would otherwise hide, unregister and release the audio twice.
            if (IsDestroy) return;
            IsDestroy = true;
            progressIcon.Hide();
            Module<MapModule>.Instance.AreaSubModule.UnregisterArea(this);
            Module<MapModule>.Instance.BuildingSubModule.UnregisterBuildingSite(this);
            groundBasePoints.Clear();
            groundBaseDrawer.UpdateInstance(true);
            Helpers.DestroySelf(groundBaseDrawer.gameObject);
            foreach (var p in occupy)
            {
                SetMapData(p, false);
            }
            foreach (var p in pointsToReplace)
            {
                SetReplaceData(p, false);
            }
            audio.stop(STOP_MODE.IMMEDIATE);
            audio.release();
        }
        void AddScaffold(Vector3Int point)
        {
            // Only cells with x % 2 == 1 and z % 2 == 0 get a scaffold; (3,0,4) gets one and
            // (4,0,4) does not.
            if (point.x % 2 == 1 && point.z % 2 == 0)
            {
                var floor = Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(point.y);
                var _stage = Object.Instantiate(BuildingSubModule.GetBuildingStyleById(0).BuildingStaging.prefab)
                   .GetComponent<BuildingStaging>();
                _stage.enabled = false;
                _stage.transform.SetParent(floor.FurnitureGroup.transform);
                // y is zeroed because the scaffold is parented to its floor's furniture group and
                // placed in that group's local space.
                var gridPos = point;
                gridPos.y = 0;
                _stage.transform.localPosition = gridPos;
                _stage.transform.localScale = Vector3.one;
                _stage.transform.rotation = Quaternion.Euler(0, 45, 0);
                _stage.SetProgress(progress);
                // The scaffold's own ground base is shown only on upper floors.
                _stage.groundBase.SetActive(point.y > 0);
                scaffolds[point] = _stage;
                Module<MapModule>.Instance.BuildingSubModule.OnStartBuild4Grids?.Invoke();
            }
        }
        void RemoveScaffold(Vector3Int point)
        {
            if (scaffolds.TryGetValue(point, out var stage))
            {
                Helpers.DestroySelf(stage.gameObject);
                scaffolds.Remove(point);
                if (finished)
                    Module<MapModule>.Instance.BuildingSubModule.OnFinishBuild4Grids?.Invoke();
            }
        }
        /// <summary>
        /// Replace points mark only the building's replaceDict; unlike SetMapData, they do not set
        /// the map area.
        /// </summary>
        void SetReplaceData(Vector3Int point, bool add)
        {
            if (add)
            {
                AddScaffold(point);
                building.replaceDict[point] = this;
            }
            else
            {
                RemoveScaffold(point);
                building.replaceDict.Remove(point);
            }
        }
        void SetMapData(Vector3Int point, bool add)
        {
            Module<MapModule>.Instance.SetArea(point, add ? this : null, true, false);
            if (add)
                AddScaffold(point);
            else
                RemoveScaffold(point);

        }
        void OnOccupyChange()
        {
            var points = occupy.Concat(pointsToReplace).ToArray();
            // With no points left, the centre and the audio keep their last values.
            if (points.Length > 0)
            {
                center = TiledMapTransfrom.GridPosToworldPos(points.Average());
                audio.set3DAttributes(center.To3DAttributes());
                // Volume is sqrt(count/32), capped at 1: 8 cells give 0.5, and 32 or more give
                // full volume.
                audio.setVolume(Mathf.Min(1, Mathf.Sqrt(points.Length / 32f)));
            }
        }
        Vector3 I_FollowableTarget.GetPosition()
        {
            // This is the centre last set by OnOccupyChange.
            return center;
        }
        public override void AddFurniture(FurnitureInstance furniture, bool invokeAction = true)
        {
        }
        public override void RemoveFurniture(FurnitureInstance furniture, bool invokeAction = true)
        {
        }
        public override void FindFurnitures(FurnitureTypeSelectorV2 type, List<FurnitureInstance> furnitureInstances)
        {
        }
        public override Zennerix.Map.InteractiveSlot FindInteractiveSlot(InteractiveSlotSelector SlotType, bool NeedNoFull)
        {
            return null;
        }
    }
}
