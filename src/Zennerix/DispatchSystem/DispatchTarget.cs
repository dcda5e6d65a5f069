/*
 * Represents a dispatch destination on the big map. It holds the current DispatchEventV2 with its
 * deadline, an optional force that turns it into a school target, and a route from the map's home
 * point through its DispatchStepPoint children. Init, which runs before the MonoBehaviour
 * callbacks, builds the route once and creates a dispatcher icon. Start picks a repeatable event
 * if none is set and links the bubble and building toggles to UI_DispatchPanel selection. Each
 * Update sets bubble visibility and, while currentActiveTask exists, moves the icon along the
 * route or pins it to the current step point.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ReminderNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// 通过组件实现界面显示和目标显示
    /// </summary>
    public class DispatchTarget : BigMapSite, IShowStudentScouresinvestor
    {

        public I18nText DisplayNameI18n;
        public I18nText CloseTipsMessageI18n;
        /// <summary>
        /// Chooses what controls visibility: HaveEvent ties it to having an event in SetEvent, and
        /// HaveSchool marks a school target; Always and Manual get no special handling here.
        /// </summary>
        public enum DisplayType
        {
            Always,
            HaveEvent,
            Manual,
            HaveSchool
        }

        public DisplayType displayType;

        /// <summary>
        /// 在气泡中显示的图标
        /// </summary>
        public Image bubbleIcon;

        /// <summary>
        /// 在控制栏中显示的图标
        /// </summary>
        public Image buildingIcon;

        /// <summary>
        /// Serialized so a target can start with a scene-assigned event; Start searches for a
        /// repeatable event only when this is empty.
        /// </summary>
        [SerializeField] private DispatchEventV2 currentEvent;
        public Transform StepRoot;

        [NonSerialized]
        public DispatcherIcon dispatcherIcon;

        [NonSerialized]
        public DispatchTask currentActiveTask;

        public Sprite defaultPost;
        
        /// <summary>
        /// Saved force id, which is 0 for non-school targets or when no force is set. Loading a
        /// positive id resolves the force and links the friendly school instance to this site.
        /// Loading 0 or less hides a school target.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        long forceID
        {
            get
            {
                if (!isSchool)
                    return 0;
                return force?.Id ?? 0;
            }
            set
            {
                if (isSchool)
                {
                    if (value > 0)
                    {
                        // When no force is found, SetForce is skipped, but the friendly school
                        // lookup below still runs.
                        if (Module<OtherForcesModule>.Instance.TryGetOtherForces(value, out var forces))
                            SetForce(forces);
                        //设置序列化的信息
                        if (Module<OtherForcesModule>.Instance.friendlySchoolDic.TryGetValue(value, out var instance))
                            instance.SetSite(this);
                    }
                    else
                    {
                        gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Saved event id, 0 when there is none. Loading an id found in eventDict restores the
        /// event and marks its runtime data as triggered; any other id clears an existing event.
        /// deadline carries Order 10, so it is saved after this property.
        /// </summary>
        [Newtonsoft.Json.JsonProperty]
        long serilizableEventID
        {
            get
            {
                if (currentEvent)
                    return currentEvent.id;
                return 0;
            }
            set
            {
                if (Module<DispatchModule>.Instance.eventDict.TryGetValue(value, out var dispatchEvent))
                {
                    SetEvent(dispatchEvent, false);
                    Module<DispatchModule>.Instance.runtimeData[value].triggered = true;
                    return;
                }
                if (currentEvent)
                    ClearEvent();
            }
        }

        [NonSerialized]
        public FriendlySchoolInstance school;
        public Image bubbleSchoolIcon;
        public TMPro.TextMeshProUGUI bubbleSchoolName;
        public int schoolLevel;

        /// <summary>
        /// 设置当前位置的衡派遣队. 不含door
        /// </summary>
        public void SetForce(OtherForces force)
        {
            this.force = force;
            // A null force hides school targets and leaves the names and sprites as they were.
            if (!force)
            {
                if (isSchool)
                    gameObject.SetActive(false);
                return;
            }

            
            // Renames the GameObject to the force name; Start matches repeatable events against
            // this name through dispatchEvent.target.
            name = force.GetforceName;
            DisplayNameI18n = force.ForceNameI18n;
            if (force is FriendlySchool fs)
            {
                Module<OtherForcesModule>.Instance.friendlySchoolDic.TryGetValue(force.Id, out var schoolInstance);

                // A destroyed friendly school gets the destroyed sprite set; in both branches the
                // selected state reuses the pressed sprite.
                if (schoolInstance != null && schoolInstance.isDestory)
                {
                    buildingIcon.sprite = fs.disabledBuildingDestory;
                    building.spriteState = new SpriteState
                    {
                        disabledSprite = fs.disabledBuildingDestory,
                        highlightedSprite = fs.highlightedBuildingDestory,
                        pressedSprite = fs.pressedBuildingDestory,
                        selectedSprite = fs.pressedBuildingDestory,
                    };
                }
                else
                {
                    buildingIcon.sprite = fs.disabledBuilding;
                    building.spriteState = new SpriteState
                    {
                        disabledSprite = fs.disabledBuilding,
                        highlightedSprite = fs.highlightedBuilding,
                        pressedSprite = fs.pressedBuilding,
                        selectedSprite = fs.pressedBuilding,
                    };
                }

            }

            if (bubbleSchoolIcon)
                bubbleSchoolIcon.sprite = force.GetforceIcon;
            if (bubbleSchoolName)
                bubbleSchoolName.text = force.GetforceName;
        }

        /// <summary>
        /// 设置当前的派遣事件, 为空时清除.
        /// </summary>
        public void SetEvent(DispatchEventV2 e, bool isNew)
        {
            // Clearing removes the old event's red point; replacing one event with another does
            // not.
            if (e == null && currentEvent)
                currentEvent.RemoveRedPoint();
            currentEvent = e;
            if (e)
            {
                // The deadline is an absolute game hour: for example, duration 24 at TotalHours
                // 100 gives 124. A zero duration gives 0, which HasDeadline treats as no deadline.
                // Passing null leaves deadline untouched.
                if (currentEvent.duration > 0)
                    deadline = currentEvent.duration + Module<TimeModule>.Instance.TotalHours;
                else
                    deadline = 0;
                if (bubbleIcon)
                    bubbleIcon.sprite = e.bubbleIcon;
            }
            if (dispatchInspector)
                dispatchInspector.SetData(this);
            // HaveEvent targets are shown only while an event is set, and hiding also deselects
            // them through IsVisable.
            if (displayType == DisplayType.HaveEvent)
                IsVisable = currentEvent;
        }

        public void ClearEvent()
        {
            SetEvent(null, false);
        }

        /// <summary>
        /// 目标是否是学校.
        /// </summary>
        public bool isSchool => displayType == DisplayType.HaveSchool;

        /// <summary>
        /// Step point children cached by GeneratePath; the value stays null until GeneratePath
        /// runs.
        /// </summary>
        DispatchStepPoint[] eventPoints;

        /// <summary>
        /// 这个路由包括home(Vector.zero)和step(由step组成). 单位m
        /// </summary>
        public List<Vector3> path;
        /// <summary>
        /// 每次游戏开始时重新计算, 不序列化的路径
        /// </summary>
        [NonSerialized]
        public (Vector3 point, float distance)[] runtimePath;

        /// <summary>
        /// 用于在地图上查找派遣队时用
        /// </summary>
        [Newtonsoft.Json.JsonProperty(Order = 10)]
        public float deadline { get; private set; }
        /// <summary>
        /// 获取派遣状态下的截至日期.
        /// </summary>
        public bool HasDeadline => deadline > 0 && hasEvent;

        /// <summary>
        /// 当前状态下, 是否显示本物体.
        /// 符合分离思想
        /// </summary>
        public bool IsVisable
        {
            get => gameObject.activeSelf;
            set
            {
                // Visibility is the GameObject's own active flag; hiding also runs OnDeSelect so a
                // hidden target does not stay selected.
                gameObject.SetActive(value);
                if (!value)
                    OnDeSelect();
            }
        }

        public bool hasEvent => currentEvent;
        public DispatchEventV2 CurrentEvent => currentEvent;

        /// <summary>
        /// True while DispatchModule.taskDic holds a task keyed by this target.
        /// </summary>
        internal bool isInDispatch => Module<DispatchModule>.Instance.taskDic.ContainsKey(this);

        protected override bool showDispatchInspector => bubble.isOn && hasEvent;

        /// <summary>
        /// Written by Update while the team travels: the index of the last route point reached and
        /// the 0 to 1 fraction toward the next one.
        /// </summary>
        [NonSerialized]
        public int currentPointIndex;
        [NonSerialized]
        public float currentPointProgress;
        Transform _pathTransform;

        /// <summary>
        /// Walks up the parents to the first one whose name starts with "市区Map" and caches it,
        /// falling back to this transform when none is found. Route points are stored in this
        /// transform's local space.
        /// </summary>
        Transform pathTransform
        {
            get
            {
                if (!_pathTransform)
                {
                    var parent = transform.parent;
                    while (parent && !parent.name.StartsWith("市区Map"))
                    {
                        parent = parent.parent;
                    }
                    _pathTransform = parent;
                }
                if (!_pathTransform)
                    _pathTransform = transform;
                return _pathTransform;
            }
        }

        /// <summary>
        /// <para>第二次的时候才去生成.</para>
        /// </summary>
        void GeneratePath()
        {
            // Returns early once the step points are cached, so the route is built only once per
            // instance.
            if (eventPoints != null)
                return;
            eventPoints = GetComponentsInChildren<DispatchStepPoint>(true);

            var parent = pathTransform;
            // Only an empty saved path is rebuilt, with the home point first and then each step
            // point in GetComponentsInChildren order; a saved path keeps its points.
            if (path == null || path.Count == 0)
            {
                //第一次自动生成
                path ??= new List<Vector3>();
                // The home position and the step points are both added in local space.
                path.Add(parent.transform.InverseTransformPoint(map.GetComponentInChildren<DispatchHomePoint>().transform.position));
                foreach (var target in eventPoints)
                    path.Add(parent.transform.InverseTransformPoint(target.transform.position));
                //不用着急结算插座点
            }
            // Runtime copy of the path, with every cumulative distance starting at 0.
            runtimePath = path.ConvertTo(p => (p, 0f));
            foreach (var target in eventPoints)
            {
                var eventPoint = parent.InverseTransformPoint(target.transform.position);
                // Each step point snaps to the nearest saved path point, which then takes the step
                // point's current position, so moved step points update the route without changing
                // path. Two step points nearest the same index share it, and the later one's
                // position wins.
                var pointIndex = path.MinIndex(out var nearest, p => (p - eventPoint).magnitude);
                target.pathPointID = pointIndex;
                runtimePath[pointIndex].point = eventPoint;
            }
            //重排序, 算距离. 滤除掉没有现实处
            var len = 0f;
            // Cumulative length from the home point: for example, the points (0,0,0), (3,4,0) and
            // (3,10,0) give the distances 0, 5 and 11.
            for (var i = 1; i < runtimePath.Length; i++)
            {
                len += (runtimePath[i].point - runtimePath[i - 1].point).magnitude;
                runtimePath[i].distance = len;
            }
            var pointLenLast = 0f;
            // Step points are activated and get their distances from home and from the previous
            // step point in child order; with the distances above, step points at indices 1 and 2
            // get distanceToPrevious 5 and 6.
            foreach (var target in eventPoints)
            {
                target.gameObject.SetActive(true);
                target.distanceToStart = runtimePath[target.pathPointID].distance;
                target.distanceToPrevious = target.distanceToStart - pointLenLast;
                pointLenLast = target.distanceToStart;
            }
        }

        /// <summary>
        /// 比MonoBehaviour更早执行.
        /// </summary>
        public override void Init(DispatchMap map)
        {
            base.Init(map);
            // A saved event with a zero deadline gets its raw duration; without an event,
            // ClearEvent applies the empty state, including the inspector refresh and HaveEvent
            // hiding.
            if (currentEvent)
            {
                if (deadline == 0)
                    deadline = currentEvent.duration;
            }
            else
            {
                ClearEvent();
            }
            GeneratePath();
            // One icon per target, parented under the map's DispatcherIconRoot and hidden until a
            // task is active; clicking it selects this target first and then handles a pending
            // dispose.
            dispatcherIcon = ObjectTable.GetUIDataInstanceComponment<DispatcherIcon>("",UILayer.MiddleUI, map.DispatcherIconRoot);
            dispatcherIcon.gameObject.SetActive(false);
            dispatcherIcon.CurrentBtn.onClick.AddListener(() =>
            {
                if (UI_DispatchPanel.Instance.currentSelect != this)
                    UI_DispatchPanel.Instance.SetSelectTarget(this);
                OnClickDispatcher();
            });

            //模拟存档
            if (force != null)
                Module<OtherForcesModule>.Instance.TryAddForce(force);
        }

        /// <summary>
        /// 只显示一张图.
        /// </summary>
        /// <param name="explan"></param>
        public void Explan(bool explan)
        {
            // true hides the bubble and false shows it; a target without a bubble is left
            // untouched.
            if (bubble != null)
            {
                bubble.gameObject.SetActive(!explan);
            }
        }

        /// <summary>
        /// 为视觉的按钮方法动态分配
        /// </summary>
        private void Start()
        {
            // Without an event, the target takes the first repeatable event in eventDict
            // enumeration order that names this GameObject and can be enabled.
            if (!currentEvent)
            {
                foreach (var dispatchEvent in Module<DispatchModule>.Instance.eventDict.Values)
                {
                    if (dispatchEvent.triggerType == DispatchEventV2.TriggerType.Repetitive 
                        && dispatchEvent.target == name 
                        && dispatchEvent.CanEnable)
                    {
                        SetEvent(dispatchEvent,false);
                        break;
                    }
                }
            }

            // Bubble and building act as exclusive. If the bubble turns on while the building is
            // on, a force target silently clears the building and stays selected. Without a force
            // both toggles end off, and the building listener then calls Deselect.
            bubble.onValueChanged.AddListener(value =>
            {
                if (value)
                {
                    if (building.isOn)
                    {
                        //有学校可以保持building
                        if (force)
                        {
                            building.SetIsOnWithoutNotify(false);
                            UI_DispatchPanel.Instance.SetSelectTarget(this);
                        }
                        else
                        {
                            building.isOn = false;
                            bubble.SetIsOnWithoutNotify(false);
                        }
                    }
                    else
                    {
                        UI_DispatchPanel.Instance.SetSelectTarget(this);
                    }
                }
                else
                {
                    UI_DispatchPanel.Instance.Deselect(this);
                }
            });
            // Mirror case: switching the bubble off first deselects through its listener. A force
            // target is then reselected; without a force both toggles end off.
            building.onValueChanged.AddListener(value =>
            {
                if (value)
                {
                    if (bubble.isOn)
                    {
                        bubble.isOn = false;
                        if (force)
                        {
                            bubble.SetIsOnWithoutNotify(false);
                            UI_DispatchPanel.Instance.SetSelectTarget(this);
                        }
                        else
                        {
                            bubble.isOn = false;
                            building.SetIsOnWithoutNotify(false);
                        }
                    }
                    else
                    {
                        UI_DispatchPanel.Instance.SetSelectTarget(this);
                    }
                }
                else
                {
                    UI_DispatchPanel.Instance.Deselect(this);
                }
            });
            // Falls back to the nearest ToggleGroup among the parents so that building toggles
            // exclude each other.
            if (!building.group)
                building.group = GetComponentInParent<ToggleGroup>();
        }

        public override string GetName()
        {
            return DisplayNameI18n.GetText();
        }

        [PostI18nText]
        public string GetCloseTipsMessage()
        {
            return CloseTipsMessageI18n.GetText();
        }
        /// <summary>
        /// 此时, currentActiveTask必定不为0
        /// </summary>
        public void OnClickDispatcher()
        {
            //如果在wait dispose显示当前页面, 并跳转页
            if (currentActiveTask.CurrentDispose != null)
            {
                // Runs only while the task has a pending dispose; otherwise the click changes
                // nothing here.
                currentActiveTask.Dispose();
            }
        }
        /// <summary>
        /// 用于需要时的跳转.
        /// </summary>
        public void OpenPanelAndSelect()
        {
            // Opens the panel and this map's tab before selecting, and does not re-send a
            // selection that already points at this target.
            UI_Main.Instance.OpenDispatchPanel();
            map.tab.SelectTab();
            if (UI_DispatchPanel.Instance.currentSelect != this)
                UI_DispatchPanel.Instance.SetSelectTarget(this);
        }

        /// <summary>
        /// 作为是否显示的开关.
        /// </summary>
        public override void OnSelect()
        {
            base.OnSelect();
            // Route points are shown only when this target has a dispatch inspector.
            if (dispatchInspector)
            {
                ShowEventPoints();
            }
        }

        public override void OnDeSelect()
        {
            base.OnDeSelect();
            // Route points stay visible after deselection while a task is running.
            if (currentActiveTask == null)
            {
                HideEventPoints();
            }
        }

        /// <summary>
        /// Bubble rules apply in order, and later ones win. A covered zone hides the bubble.
        /// Otherwise a forceless target shows it only with an event, and a force target shows it.
        /// Student-source mode or a destroyed school then hides it.
        /// </summary>
        protected virtual void Update()
        {
            //zone的lock
            if (zone && !zone.uncovered)
            {
                bubble.gameObject.SetActive(false);
            }
            else
            {
                if (!force)
                {
                    //无派遣队的积极的优先级最高.
                    bubble.gameObject.SetActive(hasEvent);
                }
                else
                {
                    bubble.gameObject.SetActive(true);
                }
            }
            //隐藏
            if (Module<DispatchModule>.Instance.ShowStudentScouresinvestor)
                bubble.gameObject.SetActive(false);
            if (school !=null && school.isDestory)
            {

                bubble.gameObject.SetActive(false);
            }

            // Keeps the building's visual selected state in step with isOn every frame.
            if (building.isOn)
            {
                building.OnSelect(null);
            }
            else
            {
                building.OnDeselect(null);
            }
            if (currentActiveTask != null)
            {
                dispatcherIcon.gameObject.SetActive(true);
                //步点的.
                if (!currentActiveTask.isPoint)
                {

                    var traveledDistance = currentActiveTask.traveledDistance;
                    // Last route point reached: with the distances 0, 5 and 11 and a
                    // traveledDistance of 8, this gives index 1; the index is clamped to 0 before
                    // the route starts.
                    currentPointIndex = Array.FindLastIndex(runtimePath, p => p.distance <= traveledDistance);
                    if (currentPointIndex < 0)
                        currentPointIndex = 0;
                    var currentpoint = runtimePath[currentPointIndex];
                    // The next point is the first whose distance is not below traveledDistance. At
                    // an exact point, or past the end, the icon sits on the current point.
                    var nextPointIndex = runtimePath.FirstIndexOf(p => p.distance >= traveledDistance);
                    Vector3 targetP;
                    if (nextPointIndex < 0 || nextPointIndex == currentPointIndex)
                    {
                        currentPointProgress = 0;
                        targetP = currentpoint.point;
                    }
                    else
                    {
                        var nextPoint = runtimePath[nextPointIndex];
                        // Fraction between the two points, for example (8 - 5) / (11 - 5) = 0.5,
                        // which is halfway.
                        currentPointProgress = (traveledDistance - currentpoint.distance) / (nextPoint.distance - currentpoint.distance);
                        // Vector2.Lerp drops z, so the interpolated local position keeps only x
                        // and y before conversion to world space.
                        targetP = Vector2.Lerp(currentpoint.point, nextPoint.point, currentPointProgress);
                    }
                    targetP = pathTransform.TransformPoint(targetP);
                    dispatcherIcon.transform.position = targetP;
                }
                else
                {
                    // While at a step point, the icon sits on that point and its fill shows the
                    // step progress; eventPoints is indexed by CurrentStepPoint.
                    var dis = dispatcherIcon.fillImage;
                    dis.fillAmount = currentActiveTask.CurrentStepPointProgress;
                    dispatcherIcon.transform.position = eventPoints[currentActiveTask.CurrentStepPoint].transform.position;
                }
                // The highlight and red point mark a pending dispose that clicking the icon
                // handles.
                if (currentActiveTask.CurrentDispose != null)
                {
                    dispatcherIcon.HeighLightBG.SetActive(true);
                    dispatcherIcon.readPoint.SetActive(true);
                }
                else
                {
                    dispatcherIcon.HeighLightBG.SetActive(false);
                    dispatcherIcon.readPoint.SetActive(false);
                }
            }
            else
            {
                dispatcherIcon.gameObject.SetActive(false);
            }


        }

        protected virtual void OnEnable()
        {
            // Route points are hidden unless a task is running and this target is the panel's
            // current selection.
            if (currentActiveTask == null || UI_Main.Instance.dispatchPanel.currentSelect != this)
            {
                HideEventPoints();
            }

            // Reapplies the force name to the bubble label each time the target is enabled.
            if (bubbleSchoolName && force)
            {
                bubbleSchoolName.text = force.GetforceName;
            }
        }

        /// <summary>
        /// 远距离跳转时修改截至时间.
        /// </summary>
        /// <param name="deadline"></param>
        public void OverwriteDeadline(float deadline)
        {
            // Sets the absolute deadline directly, bypassing the duration computation in SetEvent.
            this.deadline = deadline;
        }

        #region eventPoints

        /// <summary>
        /// 获取当前的事件点. 添加了缓存
        /// </summary>
        public DispatchStepPoint[] EventPoints => eventPoints;

        /// <summary>
        /// 事件点隐藏: 每次切换skip都会被重新生成. 不需要存序列化的. 等current生成后执行
        /// </summary>
        void HideEventPoints()
        {
            // Does nothing when StepRoot is unset; ShowEventPoints follows the same rule.
            if (StepRoot)
                StepRoot.gameObject.SetActive(false);
        }

        /// <summary>
        /// 控制EventPoint的显示, 
        /// </summary>
        void ShowEventPoints()
        {
            if (StepRoot)
                StepRoot.gameObject.SetActive(true);
        }

        #endregion
        public override void OnUncover()
        {
            base.OnUncover();
            // A linked school also tries recognition when this target is uncovered.
            school?.TryRecognize();
        }
    }
}
