/*
 * Lets the player grow or shrink the grid cells of a room that belongs to an organization and its
 * map facility, charging money for cells added and refunding cells removed. StartBuild takes a
 * facility or a config, creates a room when none is given, and moves the top UI to the
 * organization panel when the room already has an owned facility. UpdateBuildMode runs repeatedly
 * while building: it raycasts for the room or a draggable furniture, and a hold of over 0.5
 * seconds hands the same config to the organization mover or the furniture mover. A plain press
 * starts a drag whose cells reach Add or Remove, which call ModifyAdd or RemoveOccupy. ModifyAdd
 * creates the facility and organization when the first cells appear, and StopBuildInternal deletes
 * a room left with no cells, along with its facility and its organization or its link.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using FrameworkNs;
using Zennerix.Map;
using ProjectSchoolNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using ProjectSchoolNs.AudioNs;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions;
using Object = UnityEngine.Object;

public class OrganizationBuilder : AreaBuilder
{
	public override GlobalToolsModule.BuilderType type => GlobalToolsModule.BuilderType.OrganizationBuilder;
	public override Area currentArea => curRoom;

	public event Action OnRoomModify;
	public event Action OnEndModify;

	/// <summary>
	/// Price per cell: ModifyAdd multiplies it by the number of cells added, RemoveOccupy uses
	/// sellPrice for the cells actually removed.
	/// </summary>
	protected override float buyPrice => templeteFacility.GetBuyPrice;
	protected override float sellPrice => templeteFacility.GetSellPrice;

	[EventRef]
	public string Audio_OnBuildRoom;
	
	[EventRef]
	[SerializeField]
	string Audio_OnRemove;

	Facility templeteFacility;
	Organization templeteOrganization;

	public Room curRoom;
	

	MapFacility curFacility;
	Organization curOrganization;
	/// <summary>
	/// StartBuildInternal and StopBuildInternal both reset this to null; when it is null, ModifyAdd
	/// falls back to the root organization.
	/// </summary>
	[NonSerialized] public Organization ParentOrganization;//在布局模式中建立新部门时没有MapFacility无法触发设置上级部门的逻辑，需要用OrganizationBuilder指定一个上级

	readonly List<MeshRenderer> renderers = new List<MeshRenderer>();
	
	private static readonly int colorShaderProperty = Shader.PropertyToID("_Color");
	/// <summary>
	/// Used as the Lerp factor on each non-immediate update, so 0.5 closes half the remaining gap
	/// of the select box every call.
	/// </summary>
	public float selectBoxFollowSpeed = 0.5f;

	Transform[] GUIBound;
	Action<MapFacility> onBuildCompleted;

	/// <summary>
	/// Bundles the template and the current room, facility and organization so a build can be
	/// restarted or handed to a mover; equality and hash use the five object fields through
	/// object.Equals.
	/// </summary>
	public struct OrganzationBuildConfig:IEquatable<OrganzationBuildConfig>
	{
		public Facility templeteFacility;
		public Organization templeteOrganization;
		public Room curRoom;

		public MapFacility curFacility;
		public Organization curOrganization;

		public PlayerFacilityBlueprint blueprint;

		public bool Equals(OrganzationBuildConfig other)
		{
			return Equals(templeteFacility, other.templeteFacility) && Equals(templeteOrganization, other.templeteOrganization) && Equals(curRoom, other.curRoom) && Equals(curFacility, other.curFacility) && Equals(curOrganization, other.curOrganization);
		}

		public override bool Equals(object obj)
		{
			return obj is OrganzationBuildConfig other && Equals(other);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(templeteFacility, templeteOrganization, curRoom, curFacility, curOrganization);
		}
	}

	protected override void Start()
	{
		base.Start();
		// Collects the mesh renderers of the three helper objects once, after the base class has
		// set up.
		renderers.AddRange(sub.GetComponentsInChildren<MeshRenderer>());
		renderers.AddRange(plus.GetComponentsInChildren<MeshRenderer>());
		renderers.AddRange(selectBox.GetComponentsInChildren<MeshRenderer>());
	}

	/// <summary>
	/// Derives the whole config from an existing facility: its room, owner and facility template;
	/// templeteOrganization stays null here.
	/// </summary>
	public void StartBuild(MapFacility currentFacility, ModifiMode modifiMode = ModifiMode.Add)
	{
		OrganzationBuildConfig config = new OrganzationBuildConfig();
		config.curFacility = currentFacility;
		config.curRoom = currentFacility.Room;
		config.curOrganization = currentFacility.Owner;
		config.templeteFacility = currentFacility.Facility;
		
		StartBuild(modifiMode,config);
	}

	public void StartBuild(ModifiMode modifyMode, OrganzationBuildConfig config)
	{
		// When the base check refuses, nothing is changed, not even the mode.
		if (!CheckCanStartBuild()) return;
		
		this.modifyMode = modifyMode;
		templeteFacility = config.templeteFacility;
		templeteOrganization = config.templeteOrganization;
		curRoom = config.curRoom;
		curFacility = config.curFacility;
		curOrganization = config.curOrganization;
		Module<MapModule>.Instance.mapFieldModule.Hide();
		// A null room means a new facility: an empty room is made from the template and the tip
		// shows the template's MinOccupy cell count.
		if (curRoom == null)
		{
			curRoom = Module<MapModule>.Instance.CreateNewRoomFromFacility(config.templeteFacility);
			Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetFormartText("需要最小区域{0}格","需要最小区域{0}格", config.templeteFacility.MinOccupy));
		}
		StartBuild();
		// Raised after the build has started so listeners see the new mode and fields.
		OnModifyModeChanged?.Invoke();

	}
	protected override void StartBuildInternal()
	{
		base.StartBuildInternal();
		
		ParentOrganization = null;

		// A room that already has an owned facility keeps the organization panel on top; the state
		// stack is cleared and rebuilt only if a different state or a different organization is
		// showing.
		if (Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(curRoom, out var map) && map.Owner!=null)
		{
			if (UI_Main.Instance.UITopSSM.currentState != UI_Main.Instance.UITopSSM.OrganizationModePanel || UI_Main.Instance.UITopSSM.OrganizationModePanel.curOrganization!=curOrganization)
			{
				UI_Main.Instance.UITopSSM.PopAllStates();
				UI_Main.Instance.UITopSSM.PushState(UI_Main.Instance.UITopSSM.OrganizationModePanel);
				UI_Main.Instance.UITopSSM.OrganizationModePanel.SetData(curOrganization);
			}
		}
		else if(!UI_BuildMode_OrganizationModePanel.instance.isEditing) 
		{
			Module<MapModule>.Instance.MapSelecterSubModule.Disable();	//在关联已有设施的时候已经被选择，此时不能被隐藏
		}
		// The offset is zeroed both here and in StopBuildInternal, so nothing carries over between
		// sessions.
		Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
		RefreshNeedCheckState();
		UpdateBuildMode();
		UpdateBuildingAgent(true);
		
		isMouseDown = false;
		// Registered under the same key that StopBuildInternal unregisters.
		Singleton<UIManager>.Instance.RegisterPriorityReason("OrganizationBuilder", 20);
	}
	
	protected override void StopBuildInternal()
	{
		base.StopBuildInternal();
		
		ParentOrganization = null;

		if (curRoom != null)
		{
			// A room with no cells is discarded; for example a room created by StartBuild and
			// never given a cell is removed together with whatever facility and organization
			// ModifyAdd may have attached.
			if (curRoom.Occupy.Count <= 0)
			{
				Module<MapModule>.Instance.DeleteEmptyRoom(curRoom);
				if (curOrganization != null)
				{
					// A lock-protected organization that still has a facility is only unlinked
					// from it; otherwise the organization itself is removed.
					if (!curOrganization.lockDestroy || curFacility == null)
					{
						Module<OrganizationModule>.Instance.RemoveOrganization(curOrganization);
					}
					else
					{
						Module<OrganizationModule>.Instance.UnlinkMapFacility(curFacility, curOrganization);
					}
				}	
				if (curFacility!=null)
				{
					Module<MapModule>.Instance.FacilitySubModule.DeleteFacility(curFacility);
				}
			}
		}
		Singleton<CursorManager>.Instance.CursorState = CursorState.Default;
		
		OnEndModify?.Invoke();
		Module<MapModule>.Instance.MapInputSubModule.SPOffset = new Vector3(0, 0, 0);
		Singleton<UIManager>.Instance.UnregisterPriorityReason("OrganizationBuilder");
	}

	protected override void UpdateBuildMode()
	{
		//兼容上下楼层后，有Room区域可能突变为Null，使需要重绘
		dragBound.size = Vector3Int.zero;	
		// Anchors the zero-size drag bound at the build cursor and re-runs the placement check.
		if (needCheck)
		{
			dragBound.pos = BuildTransfrom.position;
			CheckCanBuild();	
		}

		//房间的编辑可能在任何时候进行，所以不能在Down的时候才判断
		if (!isMouseDown)
		{
			// Targets are read only while the mouse is up, so the room or furniture found at press
			// time stays fixed for the whole hold.
			var hitObject =
				Module<MapModule>.Instance.MapCollider.RaycastOctree
				(Module<MapModule>.Instance.MapInputSubModule.mouseRay, 200,
					MapLayer.Furniture | MapLayer.Room, CheckAirPoint, out _, out _);
			curFurniture = hitObject as FurnitureInstance;
			dropOnRoom = ReferenceEquals(hitObject, curRoom);
			dropInsideRoom = dropOnRoom && curRoom.ContainsPoint(BuildTransfrom.position);
			// Furniture counts only when it can be dragged and is in the organization panel's
			// temporary furniture list.
			dropOnFurniture = (curFurniture?.CanDrag ?? false)&&UI_BuildMode_OrganizationModePanel.instance!=null&&UI_BuildMode_OrganizationModePanel.instance.tempFurnitureList?.Contains(curFurniture) == true;
		}
		dragBound.size = Vector3Int.zero;
		dragBound.pos = BuildTransfrom.position;

		
		UpdateIcon();
		// Over draggable furniture, or inside the room in Add mode, a hold is possible, so the
		// cursor shows the crawl hint and the select box is hidden; elsewhere the box is shown and
		// eased toward the bound.
		if (dropOnFurniture)
		{
			Singleton<CursorManager>.Instance.CursorState = CursorState.PrepareCrawl;
			HideBuildingAgent();
		}
		else if (modifyMode == ModifiMode.Add && dropInsideRoom)
		{
			Singleton<CursorManager>.Instance.CursorState = CursorState.PrepareCrawl;
			HideBuildingAgent();
		}
		else
		{
			Singleton<CursorManager>.Instance.CursorState = CursorState.Default;
			ShowBuildingAgent();
			UpdateBuildingAgent(false);
		}
		// The first frame of the build is skipped so the click that started the tool does not also
		// start a placement.
		if (!InputModule.IsOnUI && Module<InputModule>.Instance.LeftButtonDown&&!IsStartBuildFrame)
		{
			StartPlaceObject();
		}

		if (isMouseDown && !InputModule.IsOnUI)
		{
			// Holding inside the room accumulates unscaled time shown on the slider; once it
			// passes 0.5 seconds (about 31 updates at 60 fps) the current config goes to the
			// organization mover.
			if (modifyMode == ModifiMode.Add && dropInsideRoom)
			{
				Singleton<CursorManager>.Instance.CursorState = CursorState.Crawling;
				insideDragTime += Time.unscaledDeltaTime;
				Slider = SceneIconElementGroup.UpdateSlider(Slider, null, new Vector2(insideDragTime, 0.5f),
					10);
				if (insideDragTime > 0.5f)
				{
					OrganzationBuildConfig newConfig = new OrganzationBuildConfig();
					newConfig.curFacility = curFacility;
					newConfig.curOrganization = curOrganization;
					newConfig.curRoom = curRoom;
					newConfig.templeteOrganization = templeteOrganization;
					newConfig.templeteFacility = templeteFacility;
					GlobalToolsModule.organizationMover.StartMove(modifyMode,newConfig);
					GlobalToolsModule.organizationMover.StartBuild();
					Slider.Hide();
					insideDragTime = 0;
				}
			}
			else if (dropOnFurniture && curFurniture == dragFurniture)
			{
				Singleton<CursorManager>.Instance.CursorState = CursorState.Crawling;
				furnitureDragTime += Time.unscaledDeltaTime;
				Slider = SceneIconElementGroup.UpdateSlider(Slider, null, new Vector2(furnitureDragTime, 0.5f),
					10);
				if (furnitureDragTime > 0.5f)
				{
					Singleton<CursorManager>.Instance.CursorState = CursorState.Crawling;
					Slider.Hide();
					furnitureDragTime = 0;
					var newConfig = new OrganzationBuildConfig();
					newConfig.curFacility = curFacility;
					newConfig.curOrganization = curOrganization;
					newConfig.curRoom = curRoom;
					newConfig.templeteOrganization = templeteOrganization;
					newConfig.templeteFacility = templeteFacility;
					// When the furniture move finishes and the panel is still editing, this
					// builder restarts with the config captured here.
					GlobalToolsModule.furnitureMover.onFinishMoveInBuildMode += () =>
					{
						if (!UI_BuildMode_OrganizationModePanel.instance.isEditing) return;
						dragFurniture = null;
						StartBuild( this.modifyMode,newConfig);
					};
					GlobalToolsModule.furnitureMover.SetData(dragFurniture);
					GlobalToolsModule.furnitureMover.StartBuild();
					curFurniture = null;
				}
			}
			else
			{
				// Any other press becomes a normal drag; clearing startBySelf makes EndPlaceObject
				// defer to the base class.
				if (Slider!=null)Slider.Hide();
				startBySelf = false;
				state = BuildState.Draging;
				RefreshNeedCheckState();
				UpdateBuildingAgent(true);
				curFurniture = null;
			}	
		}
		
		if (Module<InputModule>.Instance.LeftButtonUp&&!IsStartBuildFrame)
		{
			EndPlaceObject();
		}
		//右键取消建造
		if (Module<InputModule>.Instance.RightButtonDown)
		{
			lastDownTime = Time.unscaledTime;
		}
		// A right click released within 0.2 seconds cancels the build, e.g. down at 10.0 and up at
		// 10.15; it is ignored while the organization panel is the top state.
		if (Module<InputModule>.Instance.RightButtonUp&&Time.unscaledTime-lastDownTime<0.2f&&UI_Main.Instance.UITopSSM.currentState != UI_Main.Instance.UITopSSM.OrganizationModePanel)
		{
			StopBuild();
		}
	}

	float insideDragTime = 0;
	float furnitureDragTime = 0;
	/// <summary>
	/// True from StartPlaceObject until the press turns into a drag; it selects which branch
	/// EndPlaceObject takes.
	/// </summary>
	bool startBySelf = false;
	SceneIconElementGroup Slider;

	/// <summary>
	/// Records the press and, for whichever hold is possible, resets its timer and creates a
	/// progress slider at the mouse's world position.
	/// </summary>
	public override void StartPlaceObject()
	{
		isStartPlaceObject = true;
		startBySelf = true;
		isMouseDown = true;

		if (dropInsideRoom)
		{
			insideDragTime = 0;
			Slider = SceneIconElementGroup.CreateSlider(null, new Vector2(0, 0.5f),
				10, new Vector3Agent(Module<MapModule>.Instance.MapInputSubModule.worldMousePosition), null);
		}
		if (dropOnFurniture)
		{
			furnitureDragTime = 0;
			dragFurniture = curFurniture;
			// The furniture mover is primed with the pressed furniture at press time, before any
			// hold completes.
			GlobalToolsModule.furnitureMover.InitMouseOffset(dragFurniture);
			Slider = SceneIconElementGroup.CreateSlider(null, new Vector2(0, 0.5f),
				10, new Vector3Agent(Module<MapModule>.Instance.MapInputSubModule.worldMousePosition), null);
		}
	}
	FurnitureInstance dragFurniture;
	bool dropOnRoom;
	bool dropInsideRoom;
	bool dropOnFurniture;
	FurnitureInstance curFurniture;
	float lastDownTime;
	/// <summary>
	/// A press that never became a drag only clears the flags, timers and slider; a real drag is
	/// finished by the base class.
	/// </summary>
	public override void EndPlaceObject()
	{
		isStartPlaceObject = false;
		if (startBySelf)
		{
			isMouseDown = false;
			dropOnRoom = false;
			dropInsideRoom = false;
			furnitureDragTime = 0f;
			insideDragTime = 0;
			if (Slider != null && !Slider.isDestroy)
			{
				Slider.Hide();
			}
			
		}
		else
		{
			base.EndPlaceObject();
		}
		
	
	}
	protected override void Add()
	{
		// Non-empty selections are applied as a real change, so money and sound are handled.
		if (pointsToModify.Count > 0)
		{
			ModifyAdd(pointsToModify, false);
		}
	}

	/// <summary>
	/// Counts selected cells that belong to the room, stopping once the count reaches the room
	/// size.
	/// </summary>
	protected override void Remove()
	{
		int count = 0;
		foreach (var item in pointsToModify)
		{
			if (curRoom.Occupy.Contains(item))
			{
				count++;
				if (count >= curRoom.Occupy.Count)
				{
					break;
				}
			}
		}

		if (count == 0)
		{
			Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("未选择有效区域", null));
			return;
		}
		//连区域的最后一格删除也需要被删除，不然会报错且不合理
		if (count>=curRoom.Occupy.Count)
		{
			var tempRoom = curRoom;
			ShowDeleteRoomMbox(tempRoom);
		}
		else
		{
			RemoveOccupy(pointsToModify, false);
		}
		
		// The nav mesh is refreshed on the layer of the first selected point.
		Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(pointsToModify[0].y);
	}


	/// <summary>
	/// Adds the cells; with isReverting true, money, sound and the furniture check are skipped.
	/// </summary>
	public void ModifyAdd(List<Vector3Int> AddOccupy, bool isReverting = false)
	{
		
		Module<MapModule>.Instance.AddRoomPoints(curRoom, AddOccupy);
		if (!UI_BuildMode_OrganizationModePanel.instance.isEditing) UI_BuildMode_OrganizationModePanel.instance.ResetBuildMoney();

		if (!isReverting)
		{
			// Cost is negative and rounded: 4 cells at a buy price of 2.5 adds -10.
			int cost = Mathf.RoundToInt(-AddOccupy.Count * buyPrice);
			Module<SchoolModule>.Instance.AddMoney(cost, MoneyUseType.Facility,templeteOrganization);
			HideDragMoneyIconAfterBuild();
			
			
			Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnBuildRoom);
		}

		// The first cells of a room with no facility create one from the template; an organization
		// that already exists is linked to it and shown.
		if (!Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(curRoom, out _))
		{
			//假如因为没有新增背景而停止布局，会导致在UI不切换到AddOrganization的状态而卡死。使用lzay模式不会在刚新建空间的时候切换，数据变动的时候才切换
			UI_Main.Instance.UITopSSM.OrganizationModePanel.lazyMode = true;
			
			curFacility = Module<MapModule>.Instance.FacilitySubModule.CreateNewFacility(curRoom, templeteFacility);
			if (curOrganization != null)
			{
				curOrganization.RefreshInstanceName();
				curOrganization.SetMapFacility(curFacility);
				
				UI_Main.Instance.UITopSSM.PopAllStates();
				UI_Main.Instance.UITopSSM.PushState(UI_Main.Instance.UITopSSM.OrganizationModePanel);
				UI_Main.Instance.UITopSSM.OrganizationModePanel.SetData(curOrganization, true);
			}
		}

		// Without a facility nothing below can run.
		if (curFacility == null) return;
		
		// A facility with no owner gets a new organization from templeteOrganization, which is
		// selected and shown in the panel.
		if (curFacility.Owner == null)
		{
			curOrganization = Module<OrganizationModule>.Instance.CreateOrganizationFromTemplate(templeteOrganization, curFacility);
			curOrganization.SetNewInstanceNumber();
			
			Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(curOrganization);
			
			UI_Main.Instance.UITopSSM.PopAllStates();
			UI_Main.Instance.UITopSSM.PushState(UI_Main.Instance.UITopSSM.OrganizationModePanel);
			UI_Main.Instance.UITopSSM.OrganizationModePanel.SetData(curOrganization, true);
		}
		// The callback fires once and is then cleared.
		onBuildCompleted?.Invoke(curFacility);
		onBuildCompleted = null;
		// A non-root organization without a parent is attached to ParentOrganization or the root,
		// but never to itself.
		if (!Module<OrganizationModule>.Instance.IsRoot(curOrganization) && !curOrganization.parent)
		{
			var targetParent = ParentOrganization;
			if (targetParent == null) 
				targetParent = Module<OrganizationModule>.Instance.RootOrganization;
			if (targetParent.Id != curOrganization.Id)//curOrganization是targetParent我就不会为他配置Parent了
				curOrganization.SetParent(targetParent);
		}
		if (!isReverting)
		{
			CheckFurnitures(curFacility?.Room.FurnitureInstances.ToArray());
		}
		OnRoomModify?.Invoke();
	}
	
	/// <summary>
	/// Confirmation spawns one smoke per five cells at random cells (12 cells give 2, fewer than 5
	/// give none), deletes the room and, while editing, applies the delete in the panel; cancel
	/// changes nothing.
	/// </summary>
	private void ShowDeleteRoomMbox(Room room)
	{
		CommonButton.CommonButtonConfig[] buttonConfigs =
		{
			CommonButton.NewConfirmConfig(new Action(() =>
			{
				int smokeCount = room.Occupy.Count / 5;
				for (int i = 0; i < smokeCount; i++)
				{
					GlobalToolsModule.mapObjectDeleter.pool.Spawn("Smoke").transform.position = TiledMapTransfrom.GridPosToworldPos(room.Occupy[UnityEngine.Random.Range(0, room.Occupy.Count)]);
				}
				Module<MapModule>.Instance.DeleteRoom(room);
				Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnRemove);
				OnRoomModify?.Invoke();
				if (UI_BuildMode_OrganizationModePanel.instance.isEditing) UI_BuildMode_OrganizationModePanel.instance.ApplyDelete();
			})),
			CommonButton.NewCancelConfig()
		};
		string BoxTitle = Framework.I18nMgr.GetText("是否拆除该设施？", null);
		string BoxContext = Framework.I18nMgr.GetText("这个设施已经没有实体区域了", null);
		CommonMessageBox.NewBox(BoxTitle, BoxContext, "removeIcon", buttonConfigs, false, null, "CommonMessageBox", false, false, 999);
	}

	public void RemoveOccupy(List<Vector3Int> removeOccupy, bool isReverting = false)
	{
		// Furniture is snapshotted before the cells go, so the check covers everything that was in
		// the room.
		var sPs = curFacility.Room.FurnitureInstances.ToArray();
		// Only cells actually removed count: 3 removed at a sell price of 4 refund 12; zero
		// removed returns with no money, sound or event.
		var realRemove = Module<MapModule>.Instance.RemoveRoomPoints(curRoom, removeOccupy);
		if (realRemove<=0)//如果没有任何的区域被删除，则退出
		{
			return;
		}
		if (!isReverting)
		{
			CheckFurnitures(sPs);
			int income = Mathf.RoundToInt(realRemove * sellPrice);
			Module<SchoolModule>.Instance.AddMoney(income,MoneyUseType.Facility,curOrganization);
			HideDragMoneyIconAfterBuild();
			Singleton<AudioManager>.Instance.PlayOneShot(Audio_OnRemove);
		}

		OnRoomModify?.Invoke();
	}

	/// <summary>
	/// Runs only while the panel is editing; each furniture has its map data cleared and is
	/// re-tested at its own position and direction, then deleted when invalid and implicitly
	/// removable, or re-registered when valid.
	/// </summary>
	private void CheckFurnitures(IList<FurnitureInstance> sPs)
	{
		if (sPs == null) return;
		if (!UI_BuildMode_OrganizationModePanel.instance.isEditing) return;
		foreach (var sp in sPs)
		{
			sp.ClearMapData(true);
			if(!FurnitureBuilder.CheckFurnitureCanbuild(null,sp.pos,sp.dir,sp.TempleteId,false,false,sp))
			{
				if (sp.CanRemoveImplicitly)
				{
					sp.DeleteFurniture(true, true);
				}
			}
			else
			{
				sp.SetMapData(true);
			}
		}
	}

	void HideBuildingAgent()
	{
		selectBox.gameObject.SetActive(false);
		sub.gameObject.SetActive(false);
		plus.gameObject.SetActive(false);
	}
	void ShowBuildingAgent()
	{
		selectBox.gameObject.SetActive(true);
		sub.gameObject.SetActive(true);
		plus.gameObject.SetActive(true);
	}
	/// <summary>
	/// Grid y is scaled by the floor height for position, box height is stretched by 1.5, and the
	/// -0.5 x/z offset aligns the box with cell edges.
	/// </summary>
	void UpdateBuildingAgent(bool immediate) //移动GUI
	{
		Vector3 size = (Vector3)buildBound.size;
		Vector3 pos = (Vector3)buildBound.pos;

		pos.y *= TiledMapTransfrom.FloorHeight;

		size.y *= 1.5f;

		Vector3 targetPos = pos + new Vector3(-0.5f, 0, -0.5f);
		if (immediate)
		{
			selectBox.localPosition = targetPos;
			selectBox.localScale = size;
		}
		else
		{
			selectBox.localPosition = Vector3.Lerp(selectBox.localPosition, targetPos, selectBoxFollowSpeed);
			selectBox.localScale = Vector3.Lerp(selectBox.localScale, size, selectBoxFollowSpeed);
			//模型会缓慢伸长，是因为传入的pos是八叉树坐标，直接使用坐标，而使用Transform的话会是用真实坐标，如果缩放模式采用固定值的话瞬移前后会有落差
		}
		selectBox.localRotation = Quaternion.identity;

		// Both icons sit over the center of the bound; the mode below decides which is visible.
		plus.localPosition = pos + new Vector3(size.x / 2, 0, size.z / 2) + new Vector3(-0.5f, 0, -0.5f);
		sub.localPosition = pos + new Vector3(size.x / 2, 0, size.z / 2) + new Vector3(-0.5f, 0, -0.5f);

		switch (modifyMode)
		{
			case ModifiMode.Add:
				plus.gameObject.SetActive(true);
				sub.gameObject.SetActive(false);
				break;
			case ModifiMode.Remove:
				sub.gameObject.SetActive(true);
				plus.gameObject.SetActive(false);
				break;
		}

		if (state == BuildState.Draging)
		{
			Module<MapModule>.Instance.MapRoot.uIRangeBound.gameObject.SetActive(true);
			// The range UI uses a swapped axis frame (x, z, -y) and is shown only while dragging,
			// easing at ten times the unscaled frame time.
			Vector3 targetLocalPos = (new Vector3(pos.x, pos.z, -pos.y) + new Vector3(size.x, size.z, size.y) / 2) + new Vector3(-0.5f, -0.5f, -0.5f);
			Vector3 targeSize = new Vector3(size.x, size.z, size.y);
			if (immediate)
			{
				Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.localPosition = targetLocalPos;
				Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.sizeDelta = (Vector2)targeSize;
			}
			else
			{
				Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.localPosition = Vector3.Lerp(Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.localPosition, targetLocalPos, Time.unscaledDeltaTime*10);
				Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.sizeDelta = Vector3.Lerp(Module<MapModule>.Instance.MapRoot.uIRangeBound.rectTransform.sizeDelta, targeSize, Time.unscaledDeltaTime*10);
			}
		}
		else
		{
			Module<MapModule>.Instance.MapRoot.uIRangeBound.gameObject.SetActive(false);
		}
	}

	
/// <summary>
/// Checks one cell in order and returns at the first failure; the ground-only rule shows a tip at
/// once, the others append to buildMessage.
/// </summary>
protected override PointCheckResult CheckCanAdd(Vector3Int point, bool isInternal)
{
    int x = point.x;
    int y = point.y;
    int z = point.z;

    if (curRoom == null)
    {
        return PointCheckResult.Fail;
    }

    if (templeteFacility.groundOnly && y > 0)
    {
        Singleton<UIManager>.Instance.ShowTips(Framework.I18nMgr.GetText("只能建造在地面", null));
        return PointCheckResult.Fail;
    }

    var building = Module<MapModule>.Instance.GetBuilding(x, y, z);

    // Inside rooms need a building at the cell; outside rooms must not be in one.
    if (building == null && curRoom.roomtype == roomType.inside)
    {
        buildMessage.Append(Framework.I18nMgr.GetText("建造区域不位于建筑内", null));
        return PointCheckResult.Fail;
    }

    if (building != null)
    {
        if (curRoom.roomtype == roomType.outside)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("不能建造在建筑内部", null));
            return PointCheckResult.Fail;
        }

        if (building.IsHole(point))
        {
            buildMessage.Append(Framework.I18nMgr.GetText("建造区域被镂空", null));
            return PointCheckResult.Fail;
        }
    }

    // Once the room has a building, every new cell must be in that same building.
    if (curRoom.ParientBuilding != null && building != curRoom.ParientBuilding)
    {
        buildMessage.Append(Framework.I18nMgr.GetText("建造区域不能位于不同的建筑内", null));
        return PointCheckResult.Fail;
    }

    var existArea = Module<MapModule>.Instance.GetAreaUncheckPoint(point);
    // A cell already in this room is reported as Duplicate, not as a failure.
    if (existArea == curRoom)
    {
        return PointCheckResult.Duplicate;
    }
    if (curRoom.roomtype == roomType.outside && existArea!=null)
    {
        //全宇宙区域不能自动替换其它的区域
        buildMessage.Append(Framework.I18nMgr.GetText("key建造区域被占用", "建造区域被占用"));
        return PointCheckResult.Fail;
    }

    // Another room can be taken over only when it is a building pad.
    if (existArea is Room room)
    {
        if (!room.isBuildingPad)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("建造区域不能存在其他房间", null));
            return PointCheckResult.Fail;
        }
    }

    if (curRoom.roomtype == roomType.outside)
    {
        //全宇宙区域只能建造在地面
        var groundBlock = Module<MapModule>.Instance.GetBlock(point + Vector3Int.down);
        // Outside rooms fail when the block below exists and has a zero buildable base; a missing
        // block below does not fail here.
        if (groundBlock != null && groundBlock.buildableBase == 0)
        {
            buildMessage.Append(Framework.I18nMgr.GetText("不能建造在空中", null));
            return PointCheckResult.Fail;
        }
    }
    
    var preexistFurniture = Module<MapModule>.Instance.GetFurniture(point, Block.FurnitureSlot.ground);
    // Ground furniture that cannot be removed implicitly blocks the cell.
    if (preexistFurniture != null && preexistFurniture.CanRemoveImplicitly == false)
    {
        buildMessage.Append(Framework.I18nMgr.GetText("建造区域存在不可移除的家具", null));
        return PointCheckResult.Fail;
    }

    return PointCheckResult.Success;
}
}
