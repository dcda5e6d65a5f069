/*
 * Turns the mouse ray into hover, click, double-click and drag actions on map objects every late
 * update, and keeps a single current selection. OnLateUpdate picks the hover target, preferring
 * the nearer of a character hit and an octree hit, and feeds it to SetOverObject. A left press
 * records that target; holding past dragTime starts a drag, and release either ends the drag or
 * clicks. Click goes through SelectObject into SetSelectObject, which deselects the old target,
 * selects the new one and pushes it to the inspector panel. CanOver, CanSelect and CanDrag gate
 * each stage, and Enable and Disable toggle them together.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix;
using Zennerix.CharacterSystem;
using Zennerix.Map;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CursorNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    public class MapSelecterSubModule : MapSubModule, ILateUpdatable
    {
        /// <summary>
        /// Changed through SetOverObject or through the CanOver shutdown in OnLateUpdate, and both
        /// call OnLeaveOverTarget on the old target first.
        /// </summary>
        public I_Selecteable overtarget { get; private set; }

        public bool CanOver { get; set; } = true;

        public bool CanSelect { get; set; } = true;

        public bool CanDrag { get; set; } = true;

        /// <summary>
        /// Seconds, read from CommonModuleConfig.MapDragTime. It is the hold time before a press
        /// becomes a drag and also the upper bound of the double-click window in Click.
        /// </summary>
        float dragTime;

        /// <summary>
        /// Unscaled time of the previous click, used for double-click detection.
        /// </summary>
        float lastClick;

        public I_Selecteable selectTarget;

        /// <summary>
        /// Hover target captured when the left button went down; cleared on release, on click, at
        /// drag end and on right-button release.
        /// </summary>
        public I_Selecteable mouseDownTarget;

        public MapLayer mask = MapLayer.All;

        public bool CheckAirPoint;

        public delegate void OnOverTarget(I_Selecteable selectable);

        public OnOverTarget onOverTarget;

        public OnOverTarget onSelectTarget;

        public bool isDraging;

        public IDraggableSelectable DragingObject;

        /// <summary>
        /// Unscaled seconds the left button has been held since StartMouseDown.
        /// </summary>
        float mouseDownTime;

        bool isMouseDown;

        protected override void OnLoad()
        {
            base.OnLoad();
            dragTime = Owner.GetConfig<CommonModuleConfig>().MapDragTime;
        }

        void ILateUpdatable.OnLateUpdate(float dt)
        {
            //更新鼠标悬停
            if (Module<UIModule>.Instance.isCutSceneNew)//过场动画屏蔽选择
            {
                // Disable also clears the selection and CanOver, so the CanOver check below
                // releases the hover and ends the frame.
                Disable();
            }

            if (!CanOver)
            {
                if (overtarget != null)
                {
                    overtarget.OnLeaveOverTarget();
                    overtarget = null;
                }

                return;
            }

            // Stays float.MaxValue when characters are masked out, so any octree hit then wins the
            // distance test.
            float curMinDist = float.MaxValue;
            CharacterEntity pickedCharacter = null;
            Ray ray = Module<MapModule>.Instance.MapInputSubModule.mouseRay;

            // A null pick clears the hover only if the hover was a character; any other hover is
            // left for the octree pass to keep or replace.
            if (mask.HasFlag(MapLayer.Character))
            {
                (pickedCharacter, curMinDist) =
                    Module<CharacterModule>.Instance.characterCollisionSubModule.RaycastCharacterEntity(ray, 200f);
                if (pickedCharacter == null)
                {
                    if (overtarget is CharacterEntity)
                    {
                        SetOverObject(null);
                    }
                }
                else
                {
                    SetOverObject(pickedCharacter);
                }
            }

            var testObj =
                Owner.MapCollider.RaycastOctree(ray, 200f, mask, CheckAirPoint, out var point, out var dir);

            // Distance from the ray origin to the octree hit point, compared against the character
            // distance.
            float dist = (point - ray.origin).magnitude;

            //override .没找到或者找到了的比character更近
            if (testObj != null && dist < curMinDist)
            {
                if (mask.HasFlag(MapLayer.Furniture) && testObj is FurnitureInstance fi)
                {
                    // Furniture must beat the character by its diagonal. With a character at 10
                    // and a furniture diagonal of 3, a hit at 8 keeps the character (8 < 7 fails),
                    // while a hit at 5 takes the hover.
                    if (dist < curMinDist - fi.diagonal)
                    {
                        SetOverObject(fi);
                    }
                }
                else if (mask.HasFlag(MapLayer.EventCircle) && testObj is EventCircle.EventCircleInstanceV2 eventCircleInstanceV2)
                {
                    SetOverObject(eventCircleInstanceV2);
                }
                else if (mask.HasFlag(MapLayer.Other) && testObj is I_FirstCustomInspectorObject obj)
                {
                    SetOverObject(obj);
                }
                else if (testObj is Area area)
                {
                    // Areas go through SetOverArea, which can resolve a room to its facility or
                    // organization.
                    SetOverArea(area);
                }
                else if (testObj is SelectableGameItem item)
                {
                    SetOverObject(item);
                }
                else
                {
                    // A hit type that no branch accepts clears the hover, even if a character was
                    // picked above.
                    SetOverObject(null);
                }
            }
            else
            {
                // No nearer octree hit: the character hover is kept if there is one, otherwise the
                // hover is cleared.
                if (pickedCharacter == null)
                {
                    SetOverObject(null);
                }
            }

            if (Module<InputModule>.Instance.LeftButtonDown)
            {
                StartMouseDown();
            }

            if (isMouseDown)
            {
                if (!Module<InputModule>.Instance.LeftButtonUp)
                {
                    // Unscaled, so holds and drags still measure real time while time scale is
                    // changed.
                    mouseDownTime += Time.unscaledDeltaTime;
                    if (!isDraging)
                    {
                        // A press on empty space never turns into a drag; it can only end as a
                        // click.
                        if (mouseDownTime > dragTime && mouseDownTarget != null)
                        {
                            BeginDrag(Module<InputModule>.Instance.MousePosition);
                        }
                    }

                    if (isDraging)
                    {
                        UpdateDraging(Module<InputModule>.Instance.MousePosition);
                    }
                }
                else
                {
                    // Release ends the drag or, if no drag started, becomes a click.
                    EndMouseDown();
                }
            }

            // Right release drops the press and drag flags without producing a click or a
            // selection.
            if (Module<InputModule>.Instance.RightButtonUp)
            {
                isMouseDown = false;
                mouseDownTarget = null;
                isDraging = false;
                mouseDownTime = 0;
            }
        }

        /// <summary>
        /// Returns false and records nothing when selection is off or the pointer is over UI. For
        /// furniture, the mover's mouse offset is set up now, before any drag begins.
        /// </summary>
        public bool StartMouseDown()
        {
            if (!CanSelect || UiStatic.IsOnUI)
            {
                return false;
            }

            mouseDownTarget = overtarget;
            isMouseDown = true;
            mouseDownTime = 0;
            if (mouseDownTarget is FurnitureInstance furniture)
            {
                GlobalToolsModule.furnitureMover.InitMouseOffset(furniture);
            }

            return true;
        }

        /// <summary>
        /// Does nothing unless a press is active; forceFocus passes through to Click so a single
        /// click can still focus the target.
        /// </summary>
        public void EndMouseDown(bool forceFocus = false)
        {
            if (!isMouseDown)
            {
                return;
            }

            isMouseDown = false;
            mouseDownTarget = null;
            if (mouseDownTime >= dragTime && isDraging)
            {
                EndDrag(Module<InputModule>.Instance.MousePosition);
            }
            else
            {
                Click(forceFocus);
            }

            mouseDownTime = 0f;
        }

        /// <summary>
        /// A room with a facility becomes the facility's owner when an owner exists and the
        /// Organization layer is on, otherwise the facility when the Facility layer is on. A room
        /// without a facility that is not a building pad is used directly. Anything left falls
        /// through to the building and hallway checks, and if none match, the hover is left
        /// unchanged.
        /// </summary>
        void SetOverArea(object curObject)
        {
            if (curObject is Room r &&
                Module<MapModule>.Instance.FacilitySubModule.TryGetMapFacilityByRoom(r, out MapFacility facility))
            {
                if (facility.Owner != null && mask.HasFlag(MapLayer.Organization))
                {
                    SetOverObject(facility.Owner);
                    return;
                }

                if (mask.HasFlag(MapLayer.Facility))
                {
                    SetOverObject(facility);
                    return;
                }
            }
            else if (curObject is Room { isBuildingPad: false } room2)
            {
                SetOverObject(room2);
                return;
            }

            if (curObject is Building building)
            {
                SetOverObject(building);
            }
            else if (curObject is ProcedureStructure hallway)
            {
                SetOverObject(hallway);
            }
        }

        /// <summary>
        /// 开始拖拽
        /// </summary>
        /// <param name="screenPos"></param>
        public void BeginDrag(Vector3 screenPos)
        {
            // Ignored when dragging is off, the pointer is over UI, there is no press target, or
            // the target is not draggable. In those cases isDraging stays false and the press can
            // still end as a click.
            if (!CanDrag || InputModule.IsOnUI)
            {
                return;
            }

            if (mouseDownTarget.IsNull())
            {
                return;
            }

            if (!(mouseDownTarget is IDraggableSelectable draggable))
            {
                return;
            }

            isDraging = true;
            DragingObject = draggable;
            DragingObject.BeginDrag(screenPos);
        }

        /// <summary>
        /// 拖拽中
        /// </summary>
        /// <param name="screenPos"></param>
        public void UpdateDraging(Vector3 screenPos)
        {
            // Called each frame only while isDraging is set, so DragingObject is the object
            // BeginDrag started.
            DragingObject.Draging(screenPos);
        }

        /// <summary>
        /// 结束拖拽
        /// </summary>
        /// <param name="screenPos"></param>
        public void EndDrag(Vector3 screenPos)
        {
            // After the object's EndDrag runs, the press target is dropped and the cursor returns
            // to its default state.
            if (isDraging)
            {
                isDraging = false;
                DragingObject.EndDrag(screenPos);
                mouseDownTarget = null;
                Singleton<CursorManager>.Instance.CursorState = CursorState.Default;
            }
        }

        /// <summary>
        /// 点击响应,选中实体
        /// </summary>
        public void Click(bool forceFocus)
        {
            if (!CanSelect || InputModule.IsOnUI)
            {
                return;
            }

            // Selects whatever is hovered; clicking empty space passes null, which clears the
            // selection through SetSelectObject.
            SelectObject(overtarget);

            if (overtarget != null)
            {
                if (forceFocus)
                {
                    overtarget.Focus(0.1f);
                }
                else if (Time.unscaledTime - lastClick > 0.01f && Time.unscaledTime - lastClick < dragTime)
                {
                    overtarget.Focus(0.1f);
                }
            }

            // Recorded even when nothing is hovered, so the next click measures from this one.
            lastClick = Time.unscaledTime;
            isMouseDown = false;
            mouseDownTarget = null;
        }

        /// <summary>
        /// 强制设置目标,跳过射线检测
        /// </summary>
        /// <param name="Select"></param>
        public void SetOverObject(I_Selecteable Select)
        {
            // Same target again: no callbacks fire.
            if (overtarget == Select) return;

            // A target that refuses hover is ignored, and the previous hover stays.
            if (Select != null && !Select.canOver)
            {
                return;
            }

            if (overtarget != null)
            {
                overtarget.OnLeaveOverTarget();
            }

            overtarget = Select;

            // Over UI the target is stored and listeners are told, but the target's own
            // OnOverTarget is skipped.
            if (overtarget != null && !InputModule.IsOnUI)
            {
                overtarget.OnOverTarget();
            }

            onOverTarget?.Invoke(overtarget);
        }

        /// <summary>
        /// 取消所有选择
        /// </summary>
        public void DeSelect()
        {
            SetSelectObject(null);
        }

        /// <summary>
        /// Clears the selection only when obj is the current selection, so other selections are
        /// left alone.
        /// </summary>
        public void DeSelect(I_Selecteable obj)
        {
            if (obj == selectTarget)
            {
                SetSelectObject(null);
            }
        }

        /// <summary>
        /// 设置选择对象
        /// </summary>
        /// <param name="selecteable"></param>
        public void SelectObject(I_Selecteable selecteable)
        {
            // Does nothing for the current selection; ForceSelect and Reselect rerun the select
            // callbacks instead.
            if (selectTarget != selecteable)
            {
                SetSelectObject(selecteable);
            }
        }

        public void UnselectObject(I_Selecteable selecteable)
        {
            if (selectTarget == selecteable)
            {
                SetSelectObject(null);
            }

            if (overtarget == selecteable)
            {
                SetOverObject(null);
            }
        }

        /// <summary>
        /// 强制设置选择目标,跳过射线检测
        /// </summary>
        /// <param name="Select"></param>
        public void SetSelectObject(I_Selecteable Select)
        {
            // Objects with canSelect false are ignored, and the old selection stays.
            if (Select != null && !Select.canSelect)
            {
                return;
            }

            // While the organization build panel is editing, clearing falls back to its current
            // organization, so that organization stays selected.
            if (Select == null)
            {
                if (UI_BuildMode_OrganizationModePanel.instance?.isEditing ?? false)
                {
                    Select = UI_BuildMode_OrganizationModePanel.instance.curOrganization;
                }
            }

            // The old target is deselected even when it equals Select, so setting the same object
            // runs DeSelect and then Select again.
            if (!selectTarget.IsNull())
            {
                selectTarget.DeSelect();
            }

            selectTarget = Select;
            if (Select != null)
            {
                selectTarget.Select();
                if (onSelectTarget != null)
                {
                    onSelectTarget(selectTarget);
                }
            }

            // The inspector panel, when present, receives the new target, null included.
            if (ObjectInspectorPanel.Instance)
            {
                ObjectInspectorPanel.Instance.SetData(selectTarget);
            }
        }

        protected override void OnCleanMap()
        {
            base.OnCleanMap();
            SetSelectObject(null);
        }

        /// <summary>
        /// Game events that let other code enable, disable or clear the selector through the
        /// MapModule instance.
        /// </summary>
        class SetSelecterStateEvent : GameEvent
        {
            public bool enable;

            public override void Invoke()
            {
                if (enable)
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.Enable();
                }
                else
                {
                    Module<MapModule>.Instance.MapSelecterSubModule.Disable();
                }
            }
        }

        class ClearSelect : GameEvent
        {
            public override void Invoke()
            {
                Module<MapModule>.Instance.MapSelecterSubModule.SetSelectObject(null);
            }
        }


        /// <summary>
        /// 重选中
        /// </summary>
        /// <param name="selecteable"></param>
        public void ReselectIfSelect(I_Selecteable selecteable)
        {
            // Passing through null runs DeSelect and then Select again on the same object,
            // refreshing listeners and the inspector.
            if (selectTarget == selecteable)
            {
                SetSelectObject(null);
                SetSelectObject(selecteable);
            }
        }

        /// <summary>
        /// 强制选中
        /// </summary>
        /// <param name="selecteable"></param>
        public void ForceSelect(I_Selecteable selecteable)
        {
            if (selectTarget == selecteable)
            {
                SetSelectObject(null);
            }

            SetSelectObject(selecteable);
        }

        /// <summary>
        /// 重选中当前选中的物体
        /// </summary>
        public void Reselect()
        {
            // Copied first because SetSelectObject(null) overwrites selectTarget.
            var selecteable = selectTarget;
            if (selecteable != null)
            {
                SetSelectObject(null);
                SetSelectObject(selecteable);
            }
        }

        public void Enable()
        {
            // Without the organization build panel instance, nothing is re-enabled.
            if (!UI_BuildMode_OrganizationModePanel.instance)
            {
                return;
            }

            // CanSelect stays off while the organization panel is editing.
            if (!UI_BuildMode_OrganizationModePanel.instance.isEditing)
            {
                CanSelect = true;
            }

            CanOver = true;
            CanDrag = true;
        }

        /// <summary>
        /// Turns off hover, select and drag; pass false to keep the current selection.
        /// </summary>
        public void Disable(bool deselect = true)
        {
            if (deselect)
            {
                SetSelectObject(null);
            }

            CanSelect = false;
            CanOver = false;
            CanDrag = false;
        }
    }
}
