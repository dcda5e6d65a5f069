/*
 * Tracks which land plots the player owns on the map, builds their scene display and handles
 * buying and saving them. Loading from a map save rebuilds the owned-id set and one LandInstance
 * per configured plot. It then creates a root object, a wall outline renderer, a sale marker per
 * plot, and the school gates whose required plot is owned. Ownership changes feed back into
 * markers, gates and the outline, whose rebuild is only flagged and then performed at most once
 * per OnUpdate. Owned ids double as positions in Lands, so the set, the configured plot order and
 * each plot's index must agree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennerix;
using Zennerix.Map;
using Zennerix.Procedural;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs.PersistentNs;
using Unity.Mathematics;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs;

namespace ProjectSchoolNs.WorldNs
{
    public class MapLandSubModule : MapSubModule, IUpdatable
    {
        //玩家已经拥有的地块
        public HashSet<int> PlayerHoldLands;

        public GameObject boundGo;
        public ProceduralRenderer boundRenderer;
        public List<LandInstance> Lands;
        public Transform LandRoot;
        /// <summary>
        /// Holds one land id per map tile, read by flattening (x, z) against a size of MapSize.x by
        /// 1 by MapSize.z. It is the config's own array, not a copy.
        /// </summary>
        public int[] LandIDMap;
        public List<SchoolGate> schoolGates;
        /// <summary>
        /// Kept in step with schoolGates: one 7-unit cube per spawned gate, centered on the gate's
        /// configured position and cut out of the wall outline.
        /// </summary>
        public List<Bounds> schoolGateBounds;
        /// <summary>
        /// Set by RefreshBoundDisplay and cleared by OnUpdate, which then rebuilds the outline.
        /// </summary>
        bool boundDisplayDirty;

        /// <summary>
        /// Raised only by BuyLand, after a new plot is recorded and its display refreshed; loading
        /// and ObtainAllLands do not raise it.
        /// </summary>
        public event Action<LandInstance> OnBuyLand;


        /// <summary>
        /// Returns Vector3.zero when there are no gates, the index is out of range or the gate
        /// object has been destroyed, so a zero result cannot be told apart from a gate at the
        /// origin.
        /// </summary>
        public Vector3 GetGatePosition(int index)
        {
            if (schoolGates == null)
            {
                return Vector3.zero;
            }

            if (index < 0 || index >= schoolGates.Count)
            {
                return Vector3.zero;
            }

            if (schoolGates[index])
            {
                return schoolGates[index].transform.position;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Must run after Lands and PlayerHoldLands are filled, because each plot's Inlt parents
        /// its marker to LandRoot and reads the owned set; for the same reason LandRoot is created
        /// first. The outline is only flagged here and drawn on the next update.
        /// </summary>
        protected void CreateDisplay()
        {
            LandRoot = new GameObject().transform;
            LandRoot.transform.SetParent(Owner.MapRootTrans);
            LandRoot.transform.ResetTRS();
            LandRoot.name = "LandRoot";

            boundGo = new GameObject();
            boundGo.name = "SchoolWallBound";
            boundGo.transform.SetParent(LandRoot);
            boundGo.transform.ResetTRS();
            boundRenderer = boundGo.AddComponent<ProceduralRenderer>();
            var commonModuleConfig = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
            boundRenderer.SetProceduralGraph(commonModuleConfig.boundWallGraph);

            foreach (var land in Lands)
            {
                land.Inlt(this);
            }

            GenGate();

            RefreshBoundDisplay();
        }

        private void GenGate()
        {
            // Old gates are destroyed and both lists replaced, so every call regenerates gates and
            // their bounds from scratch and keeps them paired by position.
            if (schoolGates != null && schoolGates.Count > 0)
            {
                for (int i = schoolGates.Count - 1; i >= 0; i--)
                {
                    UnityEngine.Object.Destroy(schoolGates[i].gameObject);
                }
            }

            schoolGates = new List<SchoolGate>();
            schoolGateBounds = new List<Bounds>();
            foreach (var gateConfig in Module<GameModeModule>.Instance.MapConfig.gates)
            {
                // A gate appears only when its dependLand plot is owned, so buying that plot makes
                // BuyLand's call spawn the gate.
                if (CheckLandIsHold(gateConfig.dependLand))
                {
                    var gate = ObjectTable.GetGameObjectDataInstanceComponment<SchoolGate>("SchoolGate");
                    gate.transform.SetParent(Module<MapModule>.Instance.MapRoot.SchoolGateRoot);
                    gate.transform.localPosition = (Vector3)gateConfig.position;
                    gate.transform.localScale = Vector3.one;
                    gate.transform.localRotation = Quaternion.Euler(DirToolKit.FourDirAxis2Euler(gateConfig.dir));
                    schoolGates.Add(gate);
                    schoolGateBounds.Add(new Bounds((Vector3)gateConfig.position, new Vector3(7, 7, 7)));
                }
            }
        }

        private bool CheckLandIsHold(int landId)
        {
            return PlayerHoldLands.Contains(landId);
        }

        public bool CheckPointIsHold(Vector3Int position)
        {
            // All three overloads ignore y, look up the tile's land id in LandIDMap and test that
            // id against the owned set.
            var index = CydaLin.Kit.Get3DArrayIndex(new int3(Module<MapModule>.Instance.MapSize.x, 1, Module<MapModule>.Instance.MapSize.z), new int3(position.x, 0, position.z));
            return PlayerHoldLands.Contains(LandIDMap[index]);
        }

        public bool CheckPointIsHold(int3 position)
        {
            var index = CydaLin.Kit.Get3DArrayIndex(new int3(Module<MapModule>.Instance.MapSize.x, 1, Module<MapModule>.Instance.MapSize.z), new int3(position.x, 0, position.z));
            return PlayerHoldLands.Contains(LandIDMap[index]);
        }

        public bool CheckPointIsHold(int x, int y, int z)
        {
            var index = CydaLin.Kit.Get3DArrayIndex(new Vector3Int(Module<MapModule>.Instance.MapSize.x, 1, Module<MapModule>.Instance.MapSize.z), new Vector3Int(x, 0, z));
            return PlayerHoldLands.Contains(LandIDMap[index]);
        }

        public bool CheckLandCanBuy(int index, out HashSet<string> reason)
        {
            // Every failing check adds its reason instead of returning early. The set collapses
            // duplicates, so the owned check that appears twice yields a single message.
            reason = new HashSet<string>();
            bool canBuy = true;

            if (PlayerHoldLands.Contains(index))
            {
                canBuy = false;
                reason.Add(Framework.I18nMgr.GetText("已经拥有该地块了"));
            }

            foreach (var require in Lands[index].landPrecondition)
            {
                if (!PlayerHoldLands.Contains(require))
                {
                    canBuy = false;
                    reason.Add(Framework.I18nMgr.GetText("需要购买前置地块") + "：" + Framework.I18nMgr.GetText(Lands[require].name));
                }
            }

            // A school level equal to LvPrecondition passes; only a lower level fails.
            if (Module<SchoolModule>.Instance.schoolLv< Lands[index].LvPrecondition)
            {
                canBuy = false;
                reason.Add(Framework.I18nMgr.GetText("需要达到等级") + Lands[index].LvPrecondition);
            }

            if (PlayerHoldLands.Contains(index))
            {
                canBuy = false;
                reason.Add(Framework.I18nMgr.GetText("已经拥有该地块了"));
            }

            // Money equal to the price is enough: 12 tiles at 50 each cost 600, so 600 passes
            // while 599 fails.
            if (Module<SchoolModule>.Instance.money < Lands[index].totalPrice)
            {
                canBuy = false;
                reason.Add(Framework.I18nMgr.GetText("资金不足无法购买"));
            }

            return canBuy;
        }

        /// <summary>
        /// Does not consult CheckLandCanBuy. HashSet.Add returns false when the plot is already
        /// owned, so a repeat call charges nothing and raises no event; with careMoney false the
        /// plot is granted for free.
        /// </summary>
        public void BuyLand(int index, bool careMoney)
        {
            if (!PlayerHoldLands.Add(index))
            {
                return;
            }

            var land = Lands[index];
            if (careMoney)
            {
                Module<SchoolModule>.Instance.AddMoney(-land.totalPrice, MoneyUseType.Build);
            }

            // Order matters here: the marker hides, gates are rebuilt because one may depend on
            // this plot, the outline is flagged, and only then do listeners hear of the purchase.
            land.RefreshIconDisplay();
            GenGate();
            RefreshBoundDisplay();

            OnBuyLand?.Invoke(land);
        }

        /// <summary>
        /// Collects the tiles of every owned plot in the set's iteration order; overlapping plots
        /// would repeat tiles.
        /// </summary>
        public List<Vector3Int> GetPlayerPoints()
        {
            List<Vector3Int> points = new List<Vector3Int>();
            foreach (var ownerLand in PlayerHoldLands)
            {
                LandInstance land = Lands[ownerLand];
                points.AddRange(land.Occupy);
            }

            return points;
        }

        /// <summary>
        /// Grants every plot by position, and only newly added plots refresh their marker. Unlike
        /// BuyLand, it neither charges money, rebuilds gates nor raises OnBuyLand.
        /// </summary>
        private void ObtainAllLands()
        {
            for (int i = 0; i < Lands.Count; i++)
            {
                if (PlayerHoldLands.Add(i))
                {
                    Lands[i].RefreshIconDisplay();
                }
            }

            RefreshBoundDisplay();
        }

        /// <summary>
        /// Defers the rebuild, so several changes in one frame, such as a purchase plus a load,
        /// cost a single mesh update.
        /// </summary>
        public void RefreshBoundDisplay()
        {
            boundDisplayDirty = true;
        }

        /// <summary>
        /// Needs boundRenderer from CreateDisplay. The outline covers all owned tiles, minus the
        /// gate bounds and the tiles of facilities flagged isOutBoundFacility, and the mesh is
        /// rebuilt from those three inputs.
        /// </summary>
        public void RefreshBoundDisplayImmediate()
        {
            List<Vector3Int> points = new List<Vector3Int>();
            foreach (var ownerLand in PlayerHoldLands)
            {
                LandInstance land = Lands[ownerLand];
                points.AddRange(land.Occupy);
            }

            boundRenderer.porperty.SetPorperty("Bound", points);
            boundRenderer.porperty.SetPorperty("ExcludeBounds", schoolGateBounds);
            var excludePoints = new List<Vector3Int>();
            foreach (var facility in Module<MapModule>.Instance.FacilitySubModule.MapFacilities)
            {
                if (facility.Value.Facility.isOutBoundFacility)
                {
                    excludePoints.AddRange(facility.Value.Room.Occupy);
                }
            }

            boundRenderer.porperty.SetPorperty("ExcludePoints", excludePoints);
            boundRenderer.UpdateMesh();
        }

        protected override void OnLoadMapCompleted()
        {
            base.OnLoadMapCompleted();

            RefreshBoundDisplay();
        }

        protected override void OnSaveToMapPO(Map_PO mapPO)
        {
            base.OnSaveToMapPO(mapPO);
            mapPO.Land = CreateLandPo(PlayerHoldLands);
        }

        /// <summary>
        /// Copies the ids into a fresh list; a null set saves as an empty list.
        /// </summary>
        private Land_PO CreateLandPo(HashSet<int> playerHoldLands)
        {
            Land_PO land_PO = new Land_PO();
            land_PO.PlayerHaveLand = new List<int>();
            if (playerHoldLands != null)
            {
                land_PO.PlayerHaveLand.AddRange(playerHoldLands);
            }

            return land_PO;
        }

        protected override void OnLoadFromMapPO(Map_PO mapPO)
        {
            base.OnLoadFromMapPO(mapPO);
            // Starts empty and is replaced by a copy of the saved ids when present, so duplicate
            // saved ids collapse and a save without land data owns nothing.
            PlayerHoldLands = new HashSet<int>();
            if (mapPO.Land?.PlayerHaveLand != null)
            {
                PlayerHoldLands = new HashSet<int>(mapPO.Land.PlayerHaveLand);
            }

            var mapConfig = Module<GameModeModule>.Instance.MapConfig;
            LandIDMap = mapConfig.LandIDMap;
            Lands = new List<LandInstance>();
            // Plots are appended in config order, which is the order their ids index; the
            // preconditions come straight from the config, the array by reference.
            foreach (var landData in mapConfig.Lands)
            {
                var land = new LandInstance();
                land.name = landData.nameI18n.Value;
                land.LvPrecondition = landData.LvPrecondition;
                land.landPrecondition = landData.landPrecondition;
                land.markColor = landData.markColor;
                land.pricePerTiled = landData.pricePerTiled;
                land.Occupy.AddRange(landData.occupy);
                land.index = landData.index;
                Lands.Add(land);
            }

            CreateDisplay();
        }

        /// <summary>
        /// Clears the flag before rebuilding and does nothing while the outline is clean.
        /// </summary>
        void IUpdatable.OnUpdate(float dt)
        {
            if (boundDisplayDirty)
            {
                boundDisplayDirty = false;
                RefreshBoundDisplayImmediate();
            }
        }
    }

    /// <summary>
    /// One purchasable plot: its tiles, price and preconditions, plus a sale marker with an outline
    /// child that is shown only while the plot is selected.
    /// </summary>
    public class LandInstance : Area, I_FirstCustomInspectorObject
    {
        public int index;
        public string name;
        public int pricePerTiled;
        public int[] landPrecondition;
        public int LvPrecondition;
        public Color markColor;

        public GameObject iconObject;
        public GameObject boundGo;
        public ProceduralRenderer boundRenderer;
        MapLandSubModule module;

        public LandInstance() : base(0L)
        {
        }

        public int totalPrice
        {
            // Tile count times pricePerTiled, e.g. 12 tiles at 50 give 600; returns -1 when Occupy
            // is null.
            get { return this.Occupy != null ? this.Occupy.Count * pricePerTiled : -1; }
        }

        /// <summary>
        /// Requires module.LandRoot and module.PlayerHoldLands to exist. The center is computed
        /// before the marker is placed on it. The outline child gets an Offset equal to minus its
        /// own grid position, so the plot's tile coordinates line up with where the marker sits,
        /// and the outline starts hidden.
        /// </summary>
        public void Inlt(MapLandSubModule module)
        {
            this.module = module;
            var config = Framework.ConfigMgr.GetConfig<CommonModuleConfig>();
            iconObject = GameObject.Instantiate(config.LandSellMark);
            iconObject.transform.SetParent(module.LandRoot);
            CalculationBoundAndCenter();
            iconObject.transform.ResetTRS();
            iconObject.transform.localPosition = GetCenter();
            iconObject.name = name;

            boundGo = new GameObject();
            boundGo.name = "land bound " + name;
            boundGo.transform.SetParent(iconObject.transform);
            boundGo.transform.ResetTRS();
            boundRenderer = boundGo.AddComponent<ProceduralRenderer>();
            boundRenderer.SetProceduralGraph(config.boundGraph);
            boundRenderer.porperty.SetPorperty("Bound", occupy);
            boundRenderer.porperty.SetPorperty("Offset", -TiledMapTransfrom.WorldPosToGridPos(boundGo.transform.position));
            boundRenderer.UpdateMesh();
            boundGo.SetActive(false);

            RefreshIconDisplay();
            boundGo.layer = 5;
        }

        /// <summary>
        /// Unowned plots show the marker and register a 2×2×2 pick box one unit above the center
        /// with the map collider; owned plots hide the marker and remove the box. Ownership is
        /// checked by this plot's index.
        /// </summary>
        public void RefreshIconDisplay()
        {
            if (!module.PlayerHoldLands.Contains(index))
            {
                iconObject.SetActive((true));
                Module<MapModule>.Instance.MapCollider.AddSimple(this, new Bounds(GetCenter() + Vector3.up, new Vector3(2f, 2f, 2f)));
            }
            else
            {
                iconObject.SetActive((false));
                Module<MapModule>.Instance.MapCollider.RemoveSimple(this);
            }
        }

        public override string GetName()
        {
            return name;
        }

        /// <summary>
        /// Plots hold no furniture or slots: these overrides do nothing, and the slot search
        /// returns null.
        /// </summary>
        public override void AddFurniture(FurnitureInstance furniture, bool InvokeAction)
        {
        }

        public override void RemoveFurniture(FurnitureInstance furniture, bool InvokeAction)
        {
        }

        public override void FindFurnitures(FurnitureTypeSelectorV2 type, List<FurnitureInstance> furnitureInstances)
        {
        }

        public override InteractiveSlot FindInteractiveSlot(InteractiveSlotSelector SlotType, bool NeedNoFull)
        {
            return null;
        }

        public override MapLayer SelectedType => MapLayer.Land;

        /// <summary>
        /// Selection only toggles the outline child created in Inlt.
        /// </summary>
        public override void Select()
        {
            boundGo.SetActive(true);
        }

        public override void DeSelect()
        {
            boundGo.SetActive(false);
        }

        public override void OnOverTarget()
        {
        }

        public override void OnLeaveOverTarget()
        {
        }

        /// <summary>
        /// Switches the view to floor 0 before moving the camera to the plot center.
        /// </summary>
        public override void Focus(float speed = 0.1f)
        {
            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(0, true);
            Module<CameraModule>.Instance.MainControl.MoveTo(TiledMapTransfrom.GridPosToworldPos(GetCenter()));
        }

        public string GetCustomInspectorPath => "LandInspector";

        /// <summary>
        /// The panel must be a LandInspector; any other panel type makes the cast throw.
        /// </summary>
        public void SetPanelData(UIPanelBase panel)
        {
            ((LandInspector)panel).SetData(this);
        }
    }
}
