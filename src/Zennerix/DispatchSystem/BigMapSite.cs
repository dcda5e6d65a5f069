/*
 * Implements the clickable sites on the dispatch map. An abstract base links a building Toggle to
 * the selection on UI_DispatchPanel, picks which inspector to open and fills it. Two concrete
 * sites build on it: a student-source site and the school home point. DispatchMap calls Init on
 * each site first; after that, Toggle listeners send selection changes to
 * UI_DispatchPanel.Instance. Opened inspector panels come back through SetPanelData, and
 * I_Selecteable.DeSelect drops the cached inspector references. The student-source site pairs its
 * bubble and building toggles so at most one stays on, and hides the bubble while its zone is
 * covered.
 */
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using System;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs;
using Debug = UnityEngine.Debug;

namespace Zennerix.DispatchSystem
{
    /// <summary>
    /// With opt-in serialization, Newtonsoft writes only members marked for JSON; none of the
    /// fields declared in this class are marked.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class BigMapSite : MonoBehaviour, I_FirstCustomInspectorObject, I_Selecteable
    {
        /// <summary>
        /// DispatchMap.Init uses this as the key into DispatchModule.siteDict; a duplicate id logs
        /// an error and the later site is not added.
        /// </summary>
        [UniqueId] public long id;
        public Toggle building;
        public Toggle bubble;
        public OtherForces force;
        public UnityExtensions.Tween.TweenPlayer appearEffect;
        /// <summary>
        /// Init copies this onto the building Image, so clicks on pixels with alpha below 0.5 fall
        /// through to whatever lies beneath.
        /// </summary>
        [HideInInspector] public float alphaThreshold = 0.5f;
        [NonSerialized] public DispatchMap map;
        /// <summary>
        /// BigMapStudentSource.Update treats a null zone as uncovered and keeps its bubble visible.
        /// </summary>
        [NonSerialized] public DispatchMapZone zone;
        [NonSerialized] public DispatchMapIsland island;

        /// <summary>
        /// Set when the opened panel is handed back through SetPanelData; cleared again in
        /// I_Selecteable.DeSelect.
        /// </summary>
        [NonSerialized] public DispatchTargetInspector dispatchInspector;
        [NonSerialized] public OtherForceInspector forceInspector;
        public abstract string GetName();

        /// <summary>
        /// A subclass returns false here so that a site with a force opens the force's own
        /// inspector instead of the dispatch one.
        /// </summary>
        protected virtual bool showDispatchInspector
        {
            get { return true; }
        }

        /// <summary>
        /// Turning the toggle on selects this site. Turning it off clears the selection only if
        /// this site is still the current one, so an off event from a toggle that lost the
        /// selection leaves a newer selection alone.
        /// </summary>
        protected void InitBuildingToggle()
        {
            building.onValueChanged.AddListener(value =>
            {
                if (value)
                {
                    UI_DispatchPanel.Instance.SetSelectTarget(this);
                }
                else
                {
                    if (UI_DispatchPanel.Instance.currentSelect == this)
                    {
                        UI_DispatchPanel.Instance.SetSelectTarget(null);
                    }
                }
            });
        }

        public virtual string GetCustomInspectorPath
        {
            // Example: with a force assigned and showDispatchInspector overridden to false, the
            // path is force.InspectorUIName; in every other case it is the dispatch inspector.
            get { return !force || showDispatchInspector ? "DispatchTargetInspector" : force.InspectorUIName; }
        }

        /// <summary>
        /// Chooses by the panel's runtime type; a panel that is neither inspector type is ignored.
        /// </summary>
        public virtual void SetPanelData(UIPanelBase panel)
        {
            if (panel is DispatchTargetInspector)
            {
                this.dispatchInspector = panel as DispatchTargetInspector;
                this.dispatchInspector.SetTarget(this);
            }
            else if (panel is OtherForceInspector)
            {
                forceInspector = panel as OtherForceInspector;
                forceInspector.SetData(force);
            }
        }

        public virtual void OnSelect()
        {
            Module<MapModule>.Instance.MapSelecterSubModule.SelectObject(this);
            ProjectSchoolNs.FocusNs.PushObjectInspectorFC.ForcePush(false);
        }

        public virtual void OnDeSelect()
        {
            Module<MapModule>.Instance.MapSelecterSubModule.UnselectObject(this);
        }

        /// <summary>
        /// Must run before the site takes input, since it sets map and the alpha hit test. The
        /// threshold applies only when the toggle's target graphic is an Image.
        /// </summary>
        public virtual void Init(DispatchMap map)
        {
            // Sites are expected to sit at z of 0; any other value only logs an error, and
            // initialization carries on.
            if (transform.position.z != 0) Debug.LogError($"{name} z=0", this);
            this.map = map;
            if (!building) Debug.LogError($"大错特错 {name}", this);
            if (building.targetGraphic is Image bimg)
            {
                bimg.alphaHitTestMinimumThreshold = alphaThreshold;
            }
        }

        void I_Selecteable.Select()
        {
        }

        /// <summary>
        /// Opens the dispatch panel, pans the current map onto this site, focuses the building
        /// toggle and then sets this site as the panel's selection.
        /// </summary>
        public virtual void Focus(float speed = 0.1f)
        {
            UI_Main.Instance.OpenDispatchPanel();
            UI_Main.Instance.dispatchPanel.currentMap.MoveTo(transform);
            building.Select();
            UI_Main.Instance.dispatchPanel.SetSelectTarget(this);
        }

        MapLayer I_Selecteable.SelectedType => MapLayer.none;

        void I_Selecteable.OnLeaveOverTarget()
        {
        }

        void I_Selecteable.OnOverTarget()
        {
        }

        void I_Selecteable.DeSelect()
        {
            dispatchInspector = null;
            forceInspector = null;
            // Unity's null check on Instance skips the call once the panel has been destroyed.
            if (UI_DispatchPanel.Instance)
                UI_DispatchPanel.Instance.Deselect(this);
        }

        public virtual void OnUncover()
        {
        }

        /// <summary>
        /// Sampling at 0 resets the tween to its start pose before it plays forward, so repeated
        /// calls replay it from the beginning; without an appearEffect this does nothing.
        /// </summary>
        public void Appear()
        {
            if (!appearEffect) return;
            appearEffect.Sample(0);
            appearEffect.SetForwardDirectionAndEnabled();
        }
    }

    /// <summary>
    /// Map site that owns a StudentSourceInstance, feeds it to its bubble and opens the
    /// student-source inspector.
    /// </summary>
    public class BigMapStudentSource : BigMapSite, I_StudentSourceOwner, I_Selecteable
    {
        public Sprite post;
        public StudentSourceInstance source;
        public bool disableOnSwitch;

        public override string GetName()
        {
            return source.config.siteNameI18n.GetText();
        }

        /// <summary>
        /// Wires both toggles so turning one on while the other is on resolves to a single state.
        /// </summary>
        void Start()
        {
            bubble.GetComponent<StudentSourceMapBubble>().SetData(source);
            bubble.onValueChanged.AddListener(value =>
            {
                if (value)
                {
                    // Bubble turned on while the building is on. With a force, the building goes
                    // off silently and the site is selected through the bubble. Without one, both
                    // end up off: the building through isOn, so its own listener runs and
                    // deselects.
                    if (building.isOn)
                    {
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

            building.onValueChanged.AddListener(value =>
            {
                if (value)
                {
                    // Building turned on while the bubble is on: setting bubble.isOn fires the
                    // bubble listener, which deselects this site. With a force the site is then
                    // selected again; without one the building is also switched off silently.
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

            // 有的时候检视器或者静态预制体忘记挂了，只能拿运行时制作的时拼接了
            if (building.group == null)
                building.group = GetComponentInParent<ToggleGroup>();
        }

        /// <summary>
        /// Clears the building silently, so disabling the site raises no deselect callback.
        /// </summary>
        void OnDisable()
        {
            building.SetIsOnWithoutNotify(false);
        }

        public override string GetCustomInspectorPath
        {
            get { return "StudentSourceInspector"; }
        }

        StudentSourceInstance I_StudentSourceOwner.studentSource => source;

        bool I_Selecteable.popAllIfInSecondInspector => false;

        /// <summary>
        /// Expects the StudentSourceInspector named by GetCustomInspectorPath and passes it the
        /// source.
        /// </summary>
        public override void SetPanelData(UIPanelBase panel)
        {
            (panel as StudentSourceInspector)!.SetData(source);
        }

        /// <summary>
        /// On Switch with disableOnSwitch set, the site is deactivated and returns before
        /// base.Init, leaving map unset and the source uninitialized.
        /// </summary>
        public override void Init(DispatchMap map)
        {
            if (disableOnSwitch && PlatformUtil.IsPlatform(RuntimePlatform.Switch))
            {
                gameObject.SetActive(false);
                return;
            }

            base.Init(map);
            source.Init(this);
        }

        private void Update()
        {
            // Runs every frame, so the bubble follows the zone's uncovered flag without an
            // explicit event.
            bubble.gameObject.SetActive(!zone || zone.uncovered);
        }

        /// <summary>
        /// Raises the general discovery event and then the per-source one; the null-conditional
        /// calls make having no subscribers harmless.
        /// </summary>
        public override void OnUncover()
        {
            base.OnUncover();
            Module<DispatchModule>.Instance.onDiscoverAnyStudentSource?.Invoke();
            Module<DispatchModule>.Instance.onDiscoverStudentSource?.Invoke(source);
        }
    }

    /// <summary>
    /// School site on the map; its name comes from an I18nMgr lookup of a fixed key, and it uses
    /// only the base toggle wiring, set up in Awake.
    /// </summary>
    public class DispatchHomePoint : BigMapSite
    {
        public Sprite post;

        public override string GetName()
        {
            return Framework.I18nMgr.GetText("学校");
        }

        private void Awake()
        {
            InitBuildingToggle();
        }
    }
}
