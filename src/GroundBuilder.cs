/*
 * Paints ground tiles onto ground-level map cells while the Drawing state is active. Each frame it
 * snaps the cursor to a grid cell and eases a visual agent carrying the current brush icon toward
 * it. While the left button is held, it applies every occupied cell of the chosen brush that
 * passes CheckCanBuild and charges the ground type's buy price per changed cell. Rooms one level
 * below the brush cells get their ground regenerated, and then the navigation mesh is rebuilt.
 * Starting and stopping toggle map selection, the grid display and a UI priority reason together,
 * and a short right click stops the tool.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FMODUnity;
using Zennerix.Map.Object;
using ProjectSchoolNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.BuildNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using Helpers2;


/// <summary>
/// 地面基建全局组件
/// </summary>
public class GroundBuilder : BaseBuilder, IBuilderPlaceObject
{
    public enum BuildState
    {
        Idle,
        Drawing
    }

    /// <summary>
    /// One brush: an icon, an offset added to the cursor cell, and a SizeX by SizeY occupancy mask
    /// stored flat in BrushOccupy.
    /// </summary>
    [Serializable]
    class GroundBrushConfig : ISerializationCallbackReceiver
    {
        public GameObject BrushIcon;
        public Vector3Int Offset;
        [HideInInspector]
        public int SizeX;
        [HideInInspector]
        public int SizeY;
        [HideInInspector]
        public bool[] BrushOccupy;

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
        }

        /// <summary>
        /// Row-major lookup: with SizeY 3, cell (2, 1) reads index 2 * 3 + 1 = 7. BrushOccupy must
        /// hold at least SizeX * SizeY entries.
        /// </summary>
        public bool GetBrushOccupy(int x, int y)
        {
            int index = x * SizeY + y;
            return BrushOccupy[index];
        }
    }

    private GameObject brushIcon;

    [SerializeField]
    private Transform GroundAgent;

    [SerializeField]
    GroundBrushConfig[] BrushConfigs;

    [SerializeField]
    Transform BuildingGizmos;

    /// <summary>
    /// Update sets size to zero on every drawing frame, so only pos changes here.
    /// </summary>
    [NonSerialized]
    public intBound DragBound;

    [NonSerialized]
    public int CurrentBrush;

    [FMODUnity.EventRef]
    [SerializeField]
    private string audio_build = "event:/Receiving/MoneyRemoveRoom";
    bool isMouseDown;
    GridTransform BuildTransfrom;

    /// <summary>
    /// ID of the ground type being painted. It selects the price through ground and is compared
    /// with each cell's current ground.
    /// </summary>
    [NonSerialized]
    public int buildGroundID;

    [NonSerialized]
    public BuildState state;

    /// <summary>
    /// Unscaled time of the last right-button press, used to tell a quick click from a longer hold.
    /// </summary>
    float rightButtonDownTime;

    public override GlobalToolsModule.BuilderType type
    {
        get
        {
            return GlobalToolsModule.BuilderType.GroundBuilder;
        }
    }
    /// <summary>
    /// Adds one cell to each horizontal extent that is non-zero and moves pos back by one along any
    /// axis whose extent was negative. Size is then clamped to 1..200 horizontally and 1..3
    /// vertically. A zero extent gets nothing added, and the clamp raises it to 1.
    /// </summary>
    private intBound BuildBound
    {
        get
        {
            Vector3Int normalizeTemp_0 = new Vector3Int();
            Vector3Int offsetTemp = new Vector3Int();
            if (DragBound.size.x > 0)
            {
                normalizeTemp_0.x = 1;
            }
            else if (DragBound.size.x < 0)
            {
                normalizeTemp_0.x = 1;
                offsetTemp.x = -1;
            }
            if (DragBound.size.z > 0)
            {
                normalizeTemp_0.z = 1;
            }
            else if (DragBound.size.z < 0)
            {
                normalizeTemp_0.z = 1;
                offsetTemp.z = -1;
            }
            intBound temp = intBound.NormalizedBound(DragBound);
            temp.size.y = Mathf.Clamp(temp.size.y, 1, 3);
            temp.size.x = Mathf.Clamp(temp.size.x + normalizeTemp_0.x, 1, 200);
            temp.size.z = Mathf.Clamp(temp.size.z + normalizeTemp_0.z, 1, 200);
            temp.pos += offsetTemp;
            return temp;
        }
    }

    /// <summary>
    /// Resolved from buildGroundID on every access, so prices always follow the current ID.
    /// </summary>
    Ground ground
    {
        get
        {
            return Module<MapModule>.Instance.MapGroundDisplaySubModule.GetGround(buildGroundID);
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        state = BuildState.Idle;
        DragBound = new intBound();
    }

    /// <summary>
    /// Turns off map selection and clears the selected object so that clicks paint instead of
    /// selecting. It also shows the grid, which lets GlobalToolsModule refresh the buildable grid
    /// periodically.
    /// </summary>
    protected override void StartBuildInternal()
    {
        state = BuildState.Drawing;

        Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = false;
        Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
        Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("地面改造工具"));
        Module<MapModule>.Instance.GridSubModule.ShowGrid = true;
        Singleton<UIManager>.Instance.RegisterPriorityReason(nameof(GroundBuilder), 20);
    }

    /// <summary>
    /// Undoes StartBuildInternal: it ends any press in progress, destroys the brush icon, and
    /// restores selection, grid visibility and the UI priority reason.
    /// </summary>
    protected override void StopBuildInternal()
    {
        isMouseDown = false;
        if (brushIcon)
        {
            Destroy(brushIcon);
        }
        state = BuildState.Idle;

        Module<MapModule>.Instance.MapSelecterSubModule.CanSelect = true;
        Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);

        Module<MapModule>.Instance.GridSubModule.ShowGrid = false;
        Singleton<UIManager>.Instance.UnregisterPriorityReason(nameof(GroundBuilder));
    }

    void Update()
    {
        // Snapped every frame, even when idle, so lastMousePosition stays current for the move
        // check once drawing resumes.
        BuildTransfrom.position = GridSnapPosGround;
        if (state == BuildState.Drawing)
        {
            DragBound.size = Vector3Int.zero;

            // The brush icon is rebuilt only when the cursor enters a different cell.
            if (BuildTransfrom.position != lastMousePosition)
            {
                DragBound.pos = BuildTransfrom.position;
                UpdateBuildingAgent();
            }
            // Cleared first so that only rooms gathered in this frame are regenerated.
            modifyRoom.Clear();

            // Eases the agent a fraction of the way each frame, unscaledDeltaTime * 20, which is
            // about a third of the distance at 60 frames per second and independent of the time
            // scale. The result is then snapped to whole pixels.
            GroundAgent.transform.position = Zennerix.PixelPerfactHelper.PixelPerfect(Vector3.Lerp(GroundAgent.transform.position, TiledMapTransfrom.GridPosToworldPos(BuildBound.pos), Time.unscaledDeltaTime * 20));
            if (Module<InputModule>.Instance.LeftButtonDown && !InputModule.IsOnUI)
            {
                StartPlaceObject();
            }

            if (isMouseDown && Module<InputModule>.Instance.LeftButtonUp)
            {
                EndPlaceObject();
            }

            // Runs every frame while the button is held, so dragging paints each cell the brush
            // passes over.
            if (isMouseDown && !InputModule.IsOnUI)
            {
                int count = 0;

                Vector3Int buildPos = Vector3Int.zero;
                GroundBrushConfig brushConfig = BrushConfigs[CurrentBrush];
                for (int i = 0; i < brushConfig.SizeX; i++)
                {
                    for (int j = 0; j < brushConfig.SizeY; j++)
                    {
                        if (brushConfig.GetBrushOccupy(i, j))//笔刷占用.
                        {
                            Vector3Int pointPos = new Vector3Int(i, 0, j) + brushConfig.Offset + BuildTransfrom.position;
                            if (CheckCanBuild(pointPos))
                            {
                                // Cells that already have the target ground are skipped and not
                                // counted, so repainting the same area costs nothing.
                                if (Module<MapModule>.Instance.GetGroundID(pointPos) != buildGroundID)
                                {
                                    buildPos = pointPos;
                                    Module<MapModule>.Instance.SetGround(pointPos, buildGroundID);
                                    count++;
                                }
                            }

                            //添加可能受影响的房间
                            Vector3Int neighborgroundPos = pointPos + Vector3Int.down;
                            // The cell one level below each occupied brush cell is checked whether
                            // or not the cell was painted. A room found there on held land is
                            // queued for ground regeneration.
                            if (Module<MapModule>.Instance.CheckPointInMap(neighborgroundPos) && Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(neighborgroundPos))
                            {
                                Zennerix.Map.Room room = Module<MapModule>.Instance.GetAreaUnsafe(neighborgroundPos) as Zennerix.Map.Room;
                                if (room != null)
                                {
                                    modifyRoom.Add(room);
                                }
                            }
                        }
                    }
                }
                // One charge per frame for all changed cells. With count 4 and a buy price of 25,
                // AddMoney receives -100 and the same amount floats up at the mouse. The sound
                // plays at the last painted cell.
                if (count > 0)
                {
                    int totalprice = -count * ground.GetBuyPrice;
                    Module<SchoolModule>.Instance.AddMoney(totalprice, MoneyUseType.Build);
                    SceneIconElementGroup.CreateIconCount("money", totalprice, new ProjectSchoolNs.Vector3Agent(Module<MapModule>.Instance.MapInputSubModule.worldMousePosition)
                                                                                , null
                                                                                , new Func<float, Color>(ColorPlatteUtil.GetColorByMoneyCount));
                    Singleton<AudioManager>.Instance.PlayOneShot(audio_build, TiledMapTransfrom.GridPosToworldPos(buildPos));
                }

                //刷新地面
                foreach (var room in modifyRoom)
                {
                    room.GenGround();
                }

                Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(BuildTransfrom.position.y);//重建寻路网格.下一帧才能用
            }

            if (Module<InputModule>.Instance.RightButtonDown)
            {
                rightButtonDownTime = Time.unscaledTime;
            }
            // Example: a press at 3.00 s released at 3.15 s ends placement and stops the tool; a
            // release at 3.30 s does nothing.
            if (state != BuildState.Idle && !InputModule.IsOnUI && Module<InputModule>.Instance.RightButtonUp && (Time.unscaledTime - rightButtonDownTime < 0.2f)) //右键再按取消,按住时间不超过0.2s
            {
                EndPlaceObject();
                StopBuild();
            }
        }
        else
        {
            // Outside Drawing any held press is dropped, so returning to Drawing needs a fresh
            // click before painting.
            isMouseDown = false;
        }
        lastMousePosition = BuildTransfrom.position;
    }
    /// <summary>
    /// Replaces the icon with a fresh copy of the current brush's icon, parented to GroundAgent at
    /// its origin so it follows the agent's eased position.
    /// </summary>
    private void UpdateBuildingAgent()
    {
        Destroy(brushIcon);
        brushIcon = Instantiate(BrushConfigs[CurrentBrush].BrushIcon, GroundAgent);
        brushIcon.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Rules, in order: floor 0 or below only; enough money for one tile; inside the map; outside
    /// any area; within distance 10 of the first school gate unless the land is held; and no ground
    /// furniture with a GroundModifier behaviour. Gate distance is Euclidean: offset (6, 0, 8)
    /// gives 10 and passes, while (7, 0, 8) gives about 10.6 and fails.
    /// </summary>
    bool CheckCanBuild(Vector3Int pos)
    {
        int floor = pos.y;
        if (floor > 0)
        {
            return false;
        }

        if (Module<SchoolModule>.Instance.money < ground.GetBuyPrice)
            return false;

        //area check
        int x = pos.x, z = pos.z;
        if (!Module<MapModule>.Instance.CheckPointInMap(x, floor, z))
        {
            return false;
        }
        if (Module<MapModule>.Instance.GetAreaUnsafe(x, floor, z) != null)
        {
            return false;
        }

        // 必须要与校门口位置连通
        if (Module<MapModule>.Instance.MaplandSubModule.CheckPointIsHold(x, floor, z) == false)
        {
            var gate = TiledMapTransfrom.WorldPosToGridPosToVector3Int(Module<MapModule>.Instance.MaplandSubModule.schoolGates[0].transform.position);
            var loc = pos - gate;
            if (loc.magnitude > 10)
                return false;
        }

        FurnitureInstance furniture = Module<MapModule>.Instance.GetFurniture(pos, Zennerix.Map.Block.FurnitureSlot.ground);
        if (furniture != null && furniture.TryGetBehaviour<GroundModifier>(out var behaviour))
        {
            return false;
        }

        return true;
    }

    //因为有碰撞体所以允许拖拽
    public bool AllowDrag
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// True from a left press until its release or until the tool stops.
    /// </summary>
    public bool IsStartPlaceObject
    {
        get
        {
            return isMouseDown;
        }
    }

    public void StartPlaceObject()
    {
        isMouseDown = true;
    }

    public void EndPlaceObject()
    {
        isMouseDown = false;
    }

    /// <summary>
    /// Reused across frames; filled and consumed within a single Update.
    /// </summary>
    List<Zennerix.Map.Room> modifyRoom = new List<Zennerix.Map.Room>();
}
