/*
 * Lets the user edit copies of club strategy categories. Each category gets a tab, a furniture
 * model under a pivot, and a set of positions, each shown as a draggable scene agent plus a
 * screen-space label. SetData stores the array returned by JsonUtilityEx.Clone and builds the tabs
 * and job entries; opening a tab calls EditClubStrategyCategory, which rebuilds the model, camera
 * and position elements. Update and LateUpdate run the mouse drag, and SyncToPoint writes each
 * agent's pose back into its StrategyPosition in pivot-local space. The confirm button hands the
 * working array to the onConfirm callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using FrameworkNs.UINs;
using FrameworkNs.UtilitiesNs;
using static ProjectSchoolNs.OrganizationalNs.ClubModData;
using ProjectSchoolNs.CharacterNs.DrawNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.UINs.DataEditNs.WidgetNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.FurnitureNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs.ModNs
{
    public class ClubCourtEditPanel : UIPanelBase
    {
        [SerializeField]
        private Button confirmBtn;

        [SerializeField]
        private Button cancelBtn;

        [SerializeField]
        private TabControl tabControl;

        [SerializeField]
        private SimpleElementContainerPreset<ClubCourtElementUI> clubCourtElements;

        [SerializeField]
        private SimpleElementContainerPreset<PositionDefinitionElementUI> positionDefinitionElements;

        [SerializeField]
        private FloatInputFieldWidget abilityTrainEffectWidget;

        [SerializeField]
        private FloatInputFieldWidget strategyTrainProficiencyFactorWidget;

        [SerializeField]
        private Transform positionElementUIRoot;

        [SerializeField]
        private ClubCourtPositionElementUI positionElementUIPrefab;

        [SerializeField]
        private Transform positionSceneAgentRoot;

        [SerializeField]
        private ClubCourtPositionSceneAgent positionElementSceneAgentPrefab;

        [SerializeField]
        private LayerMask agentLayerMask;

        [SerializeField]
        private Transform modelPivot;

        [SerializeField]
        private FreeCameraController freeCameraController;

        [SerializeField]
        private Transform resetCameraTrans;

        [SerializeField]
        private Toggle usePlaneToggle;

        [SerializeField]
        private float mouseDragRotationSpeed = 1f;

        /// <summary>
        /// Working array from SetData's JsonUtilityEx.Clone call; all edits land here, and this
        /// array is what the confirm button passes to onConfirm.
        /// </summary>
        private ClubStrategyCategoryProxy[] strategyCategoryProxies;

        private MemberJobDefinitionProxy[] memberJobDefinitionProxies;

        /// <summary>
        /// Category the widgets, model and position elements currently show. SetData sets it to
        /// null on purpose so that EditClubStrategyCategory's same-category guard cannot skip the
        /// first setup.
        /// </summary>
        private ClubStrategyCategoryProxy currentEdit;

        private Action<ClubStrategyCategoryProxy[]> onConfirm;

        private Action onClose;

        /// <summary>
        /// Keyed by StrategyPosition instance, so RefreshPositionElementUI can keep the elements of
        /// positions that survive a change to Positions.
        /// </summary>
        private Dictionary<StrategyPosition, ClubCourtPositionElement> positionElementDict = new Dictionary<StrategyPosition, ClubCourtPositionElement>();

        public Transform ModelPivot => modelPivot;

        public Camera Cam => freeCameraController.Camera;

        private GameObject model;

        /// <summary>
        /// When true, colliders under modelPivot are disabled, so drag raycasts pass through the
        /// model and only hit other non-agent colliders.
        /// </summary>
        private bool usePlane;

        /// <summary>
        /// Chosen when a drag starts: true moves the agent, false rotates it.
        /// </summary>
        private bool isMovePos;

        /// <summary>
        /// While moving, this is the screen offset from the cursor to the agent, so the agent keeps
        /// its place relative to the cursor. While rotating, it is overwritten with the cursor's
        /// travel since the press.
        /// </summary>
        private Vector3 mouseOffset;

        private Vector3 startMousePosition;

        private Vector3 startPosition;

        private Quaternion startRotation;

        /// <summary>
        /// Set only by AddPointAndDrag, so that a right-click cancel removes the freshly added
        /// position instead of just restoring its pose.
        /// </summary>
        private StrategyPosition toAddStrategyPosition;

        /// <summary>
        /// Non-null means a drag is in progress. It also blocks camera look through CanStartLook.
        /// </summary>
        private ClubCourtPositionSceneAgent currentDragAgent;

        protected override void Awake()
        {
            base.Awake();
            if ((bool)confirmBtn)
            {
                // The confirm button passes the working array, then closes the panel.
                confirmBtn.onClick.AddListener(delegate
                {
                    onConfirm?.Invoke(strategyCategoryProxies);
                    ClosePanel();
                });
            }
            if ((bool)cancelBtn)
            {
                cancelBtn.onClick.AddListener(base.ClosePanel);
            }
            if ((bool)abilityTrainEffectWidget)
            {
                // The value widgets write straight into whichever category is currently being
                // edited.
                abilityTrainEffectWidget.OnValueChanged += delegate(FloatInputFieldWidget widget, float value)
                {
                    currentEdit.AbilityTrainEffect = value;
                };
            }
            if ((bool)strategyTrainProficiencyFactorWidget)
            {
                strategyTrainProficiencyFactorWidget.OnValueChanged += delegate(FloatInputFieldWidget widget, float value)
                {
                    currentEdit.StrategyTrainProficiencyFactor = value;
                };
            }
            freeCameraController.CanStartLook = CanStartLook;
            if ((bool)usePlaneToggle)
            {
                usePlaneToggle.onValueChanged.AddListener(delegate(bool arg)
                {
                    usePlane = arg;
                    UpdateCollider();
                });
                // onValueChanged fires only on change, so the toggle's starting state is copied
                // here.
                usePlane = usePlaneToggle.isOn;
            }
            UpdateCollider();
        }

        /// <summary>
        /// Camera look starts only when no agent is being dragged, so a left-drag on an agent does
        /// not also turn the camera.
        /// </summary>
        private bool CanStartLook()
        {
            return currentDragAgent == null;
        }

        protected override void OnInternalClose()
        {
            onClose?.Invoke();
            // Clearing the callback after invoking it means a later OnDisable does not call it a
            // second time.
            onClose = null;
            base.OnInternalClose();
        }

        protected override void OnDisable()
        {
            // Disabling destroys the model and all position elements, so reopening needs SetData
            // again.
            ReleaseSceneObject();
            ReleasePositionElementUI();
            onClose?.Invoke();
            base.OnDisable();
        }

        public void SetData(MemberJobDefinitionProxy[] memberJobDefinitionProxies, ClubStrategyCategoryProxy[] strategyCategoryProxies, ClubStrategyCategoryProxy select, Action<ClubStrategyCategoryProxy[]> onConfirm, Action onClose)
        {
            this.memberJobDefinitionProxies = memberJobDefinitionProxies;
            // The index is looked up in the caller's array before cloning, then used to pick the
            // matching element of the working copy. For example, selecting the third of three
            // categories gives index 2, so currentEdit becomes clone[2]. A null select picks index
            // 0.
            int selectIndex = ((select != null) ? strategyCategoryProxies.IndexOf(select) : 0);
            strategyCategoryProxies = (this.strategyCategoryProxies = JsonUtilityEx.Clone(strategyCategoryProxies));
            this.onConfirm = onConfirm;
            this.onClose = onClose;
            currentEdit = strategyCategoryProxies.GetValueSafe(selectIndex);
            // Existing tabs are dropped before the list is rebuilt from the new categories.
            tabControl.UnselectTab();
            tabControl.TabTitles.Clear();
            TabTitle selectTab = null;
            using (SimpleElementContainer<ClubCourtElementUI>.InitElementScope initElementScope = clubCourtElements.Container.InitVisibleElementByScope())
            {
                foreach (ClubStrategyCategoryProxy item in strategyCategoryProxies)
                {
                    ClubCourtElementUI clubCourtElementUI = initElementScope.TakeOne();
                    // No edit action is passed, so the element's edit button does nothing; opening
                    // the tab drives editing instead.
                    clubCourtElementUI.SetData(item, null);
                    // The element comes from the container's scope, so old listeners are removed;
                    // each tab title then carries exactly one listener, for its own item.
                    clubCourtElementUI.TabTitle.Events.OnOpened.RemoveAllListeners();
                    clubCourtElementUI.TabTitle.Events.OnOpened.AddListener(delegate
                    {
                        EditClubStrategyCategory(item);
                    });
                    tabControl.AddTabTitle(clubCourtElementUI.TabTitle);
                    if (currentEdit == item)
                    {
                        selectTab = clubCourtElementUI.TabTitle;
                    }
                }
            }
            using (SimpleElementContainer<PositionDefinitionElementUI>.InitElementScope positionScope = positionDefinitionElements.Container.InitVisibleElementByScope())
            {
                foreach (MemberJobDefinitionProxy memberJobDefinitionProxy in memberJobDefinitionProxies)
                {
                    // One entry per job definition, each given this panel as its owner.
                    positionScope.TakeOne().SetData(this, memberJobDefinitionProxy);
                }
            }
            ClubStrategyCategoryProxy selectCategory = currentEdit;
            // Reset so the tab-open path below reaches the full setup in EditClubStrategyCategory.
            currentEdit = null;
            if (selectTab == null)
            {
                // No tab matched, for example because the category array is empty, so the first
                // tab is selected instead.
                tabControl.SelectFirstTab();
            }
            else if (tabControl.GetCurrentSelectTab() == selectTab)
            {
                // The tab is already selected, so no OnOpened fires; edit the selected category directly.
                EditClubStrategyCategory(selectCategory);
            }
            else
            {
                // Selecting a different tab fires OnOpened, which calls EditClubStrategyCategory
                // for that tab's item.
                tabControl.SelectTab(selectTab);
            }
        }

        private void CreateSceneObject()
        {
            // Unknown furniture id: no model is built, but the caller still resets the camera and
            // positions.
            if (!Singleton<FurnitureAssetTable>.Instance.TryGet(currentEdit.DependFurnitureId, out var resule))
            {
                return;
            }
            // The pivot is inactive while the prefab is instantiated and its FurnitureBehaviour
            // and EventCircle components are disabled, so those components never get OnEnable or
            // Start in this preview.
            modelPivot.gameObject.SetActive(false);
            model = UnityEngine.Object.Instantiate(resule.prefab, modelPivot);
            model.transform.localPosition = Vector3.zero;
            model.transform.rotation = Quaternion.identity;
            foreach (FurnitureBehaviour furnitureBehaviour in model.GetComponentsInChildren<FurnitureBehaviour>(includeInactive: true))
            {
                furnitureBehaviour.enabled = false;
            }
            foreach (EventCircle.EventCircleInstanceV2 eventCircle in model.GetComponentsInChildren<EventCircle.EventCircleInstanceV2>(includeInactive: true))
            {
                eventCircle.enabled = false;
            }
            // Exceptions thrown while reactivating the pivot are logged, not rethrown, so
            // UpdateCollider still runs.
            try
            {
                modelPivot.gameObject.SetActive(true);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            // The new model's colliders follow the current usePlane setting.
            UpdateCollider();
        }

        private void EditClubStrategyCategory(ClubStrategyCategoryProxy clubStrategyCategoryProxy)
        {
            // Reopening the category already being edited is a no-op, which keeps its positions
            // and camera as they are.
            if (!(currentEdit == clubStrategyCategoryProxy))
            {
                currentEdit = clubStrategyCategoryProxy;
                // Allowed ranges: ability train effect 0 to 20, proficiency factor 0 to 3.
                abilityTrainEffectWidget.SetData(currentEdit.AbilityTrainEffect, 0f, 20f);
                strategyTrainProficiencyFactorWidget.SetData(currentEdit.StrategyTrainProficiencyFactor, 0f, 3f);
                // The old model is released before the new one is created, so there is never more
                // than one model under the pivot.
                ReleaseSceneObject();
                CreateSceneObject();
                ResetCamera();
                RefreshPositionElementUI();
            }
        }

        /// <summary>
        /// Reconciles elements with currentEdit.Positions by instance. For example, if the old
        /// elements are {A, B} and Positions is [B, C], then B is kept, C is created, and A is
        /// destroyed. Kept elements are not given new data.
        /// </summary>
        private void RefreshPositionElementUI()
        {
            Dictionary<StrategyPosition, ClubCourtPositionElement> dictionary = positionElementDict;
            positionElementDict = new Dictionary<StrategyPosition, ClubCourtPositionElement>();
            StrategyPosition[] positions = currentEdit.Positions;
            ClubCourtPositionElement value;
            foreach (StrategyPosition dataPositionElement in positions)
            {
                if (!dictionary.Remove(dataPositionElement, out value))
                {
                    value = new ClubCourtPositionElement
                    {
                        SceneAgent = UnityEngine.Object.Instantiate(positionElementSceneAgentPrefab, positionSceneAgentRoot, worldPositionStays: false),
                        UI = UnityEngine.Object.Instantiate(positionElementUIPrefab, positionElementUIRoot, worldPositionStays: false)
                    };
                    // An out-of-range jobIndex is clamped and written back into the data. For
                    // example, jobIndex 5 with 3 jobs becomes 2.
                    dataPositionElement.jobIndex = Mathf.Clamp(dataPositionElement.jobIndex, 0, memberJobDefinitionProxies.Length - 1);
                    MemberJobDefinitionProxy jobDefinition = memberJobDefinitionProxies.GetValueSafe(dataPositionElement.jobIndex);
                    value.SceneAgent.gameObject.SetActive(value: true);
                    value.SceneAgent.SetData(this, jobDefinition, dataPositionElement);
                    value.UI.gameObject.SetActive(value: true);
                    value.UI.SetData(this, jobDefinition, dataPositionElement);
                }
                positionElementDict[dataPositionElement] = value;
            }
            // Whatever is still in the old dictionary no longer appears in Positions, so its
            // objects are destroyed.
            foreach (ClubCourtPositionElement oldElement in dictionary.Values)
            {
                if ((bool)oldElement.SceneAgent)
                {
                    UnityEngine.Object.Destroy(oldElement.SceneAgent.gameObject);
                }
                if ((bool)oldElement.UI)
                {
                    UnityEngine.Object.Destroy(oldElement.UI.gameObject);
                }
            }
        }

        private void ReleasePositionElementUI()
        {
            foreach (var (_, element) in positionElementDict)
            {
                if ((bool)element.SceneAgent)
                {
                    UnityEngine.Object.Destroy(element.SceneAgent.gameObject);
                }
                if ((bool)element.UI)
                {
                    UnityEngine.Object.Destroy(element.UI.gameObject);
                }
            }
            positionElementDict.Clear();
        }

        private void ReleaseSceneObject()
        {
            if (!(model == null))
            {
                UnityEngine.Object.Destroy(model);
                // Clearing the field lets later calls know no model exists.
                model = null;
            }
        }

        private void ResetCamera()
        {
            // The camera is reset only if a reset transform is assigned; otherwise it stays where
            // it was.
            if ((bool)resetCameraTrans)
            {
                freeCameraController.transform.position = resetCameraTrans.position;
                freeCameraController.transform.rotation = resetCameraTrans.rotation;
            }
        }

        private void UpdateCollider()
        {
            Collider[] componentsInChildren = modelPivot.GetComponentsInChildren<Collider>();
            for (int i = 0; i < componentsInChildren.Length; i++)
            {
                componentsInChildren[i].enabled = !usePlane;
            }
        }

        private void Update()
        {
            // No drag is active, so only a fresh left press on an agent can start one.
            if (currentDragAgent == null)
            {
                if (!Input.GetMouseButtonDown(0))
                {
                    return;
                }
                // The pick ray only hits the agent layers, up to 100 units away.
                if (!Physics.Raycast(Cam.ScreenPointToRay(Input.mousePosition), out var hitInfo, 100f, agentLayerMask))
                {
                    return;
                }
                // The collider may sit on a child object, so the agent is looked up through its
                // parents; if none is found, no drag starts.
                currentDragAgent = hitInfo.collider.GetComponentInParent<ClubCourtPositionSceneAgent>();
                if (!currentDragAgent)
                {
                    return;
                }
                Vector3 screenPosition = Cam.WorldToScreenPoint(currentDragAgent.transform.position);
                // Example: the agent appears at screen (400,300) and the press is at (410,295), so
                // the offset is (-10,5). When the cursor later reaches (500,300), the ray is cast
                // through (490,305).
                mouseOffset = screenPosition - Input.mousePosition;
                startMousePosition = Input.mousePosition;
                // Holding Left Control at the moment of the press chooses rotation instead of
                // movement for the whole drag.
                isMovePos = !Input.GetKey(KeyCode.LeftControl);
                startPosition = currentDragAgent.transform.position;
                startRotation = currentDragAgent.transform.rotation;
            }
            else
            {
                if (!Input.GetMouseButton(0))
                {
                    return;
                }
                if (isMovePos)
                {
                    // The inverted mask hits anything except agents, which includes the model's
                    // colliders unless usePlane is on. If the ray misses, the agent stays where it
                    // is for that frame.
                    if (!Physics.Raycast(Cam.ScreenPointToRay(Input.mousePosition + mouseOffset), out var groundHit, 100f, ~(int)agentLayerMask))
                    {
                        return;
                    }
                    currentDragAgent.transform.position = groundHit.point;
                }
                else
                {
                    mouseOffset = Input.mousePosition - startMousePosition;
                    // Yaw comes from the horizontal cursor travel since the press. For example,
                    // moving 30 px to the right at speed 1 turns the agent -30 degrees from its
                    // start rotation.
                    currentDragAgent.transform.rotation = startRotation * Quaternion.Euler(0f, (0f - mouseOffset.x) * mouseDragRotationSpeed, 0f);
                }
                // The pose is synced every frame, so the data and the screen label follow the
                // agent during the drag.
                SyncToPoint(currentDragAgent);
            }
        }

        private void LateUpdate()
        {
            if (!currentDragAgent)
            {
                return;
            }
            // Releasing the left button commits the drag and refreshes the selected tab's status.
            if (Input.GetMouseButtonUp(0))
            {
                currentDragAgent = null;
                toAddStrategyPosition = null;
                UpdateCurrentState();
            }
            else if (Input.GetMouseButtonDown(1))
            {
                currentDragAgent.transform.position = startPosition;
                currentDragAgent.transform.rotation = startRotation;
                SyncToPoint(currentDragAgent);
                // The drag is ended before RemovePoint runs, because the refresh it triggers
                // destroys the removed position's agent.
                currentDragAgent = null;
                if (toAddStrategyPosition != null)
                {
                    RemovePoint(toAddStrategyPosition);
                }
                toAddStrategyPosition = null;
                UpdateCurrentState();
            }
        }

        private void UpdateCurrentState()
        {
            // Refreshes the selected tab's status, which depends on whether the category has any
            // positions.
            if (tabControl.GetCurrentSelectTab().TryGetComponent<ClubCourtElementUI>(out var courtElementUI))
            {
                courtElementUI.UpdateStatus();
            }
        }

        private void SyncToPoint(ClubCourtPositionSceneAgent sceneAgent)
        {
            // Stores the pose relative to the pivot, which is the inverse of what
            // ClubCourtPositionSceneAgent.SetData applies.
            sceneAgent.Data.point = ModelPivot.InverseTransformPoint(sceneAgent.transform.position);
            sceneAgent.Data.RotY = (Quaternion.Inverse(ModelPivot.rotation) * sceneAgent.transform.rotation).eulerAngles.y;
        }

        public void RemovePoint(StrategyPosition data)
        {
            // Removes the position by instance; the refresh that follows destroys its agent and
            // label.
            currentEdit.Positions = currentEdit.Positions.Where((StrategyPosition t) => t != data).ToArray();
            RefreshPositionElementUI();
        }

        public void AddPointAndDrag(MemberJobDefinitionProxy memberJobDefinitionProxy)
        {
            StrategyPosition strategyPosition = new StrategyPosition
            {
                jobIndex = memberJobDefinitionProxies.IndexOf(memberJobDefinitionProxy),
                point = Vector3.zero,
                RotY = 0f
            };
            currentEdit.Positions = currentEdit.Positions.Append(strategyPosition).ToArray();
            // The refresh creates this position's elements, so the dictionary lookup two lines
            // down succeeds.
            RefreshPositionElementUI();
            toAddStrategyPosition = strategyPosition;
            currentDragAgent = positionElementDict[strategyPosition].SceneAgent;
            // The new agent is dropped where the cursor ray meets a non-agent collider, and the
            // offset is recomputed from that spot. On a miss the offset is zero, so the agent then
            // follows the cursor directly.
            if (Physics.Raycast(Cam.ScreenPointToRay(Input.mousePosition + mouseOffset), out var hitInfo, 100f, ~(int)agentLayerMask))
            {
                currentDragAgent.transform.position = hitInfo.point;
                Vector3 screenPosition = Cam.WorldToScreenPoint(currentDragAgent.transform.position);
                mouseOffset = screenPosition - Input.mousePosition;
            }
            else
            {
                mouseOffset = Vector3.zero;
            }
            startMousePosition = Input.mousePosition;
            // No button press started this drag, so Update's held-button branch moves the agent
            // for as long as the left button stays down.
            isMovePos = true;
            // This start pose is what a right-click cancel returns to before removing the
            // position.
            startPosition = currentDragAgent.transform.position;
            startRotation = currentDragAgent.transform.rotation;
        }

        /// <summary>
        /// Pairs the scene agent and the screen label that belong to one position.
        /// </summary>
        private class ClubCourtPositionElement
        {
            public ClubCourtPositionSceneAgent SceneAgent;

            public ClubCourtPositionElementUI UI;
        }
    }
}
