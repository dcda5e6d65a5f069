/*
 * Defines vehicle tuning data, the vehicle path graph, and the FacilityService layer with its
 * hooks. Each VehiclePathNode builds one VehiclePathLink per target in Awake. Refersh caches the
 * node's position and recomputes each outgoing link's direction and length. FacilityService feeds
 * source capacity into FacilityServiceModule and maps character properties to colours.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.PoolNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;
using UnityExtensions;
using XNode;
using Object = UnityEngine.Object;

namespace ProjectSchoolNs
{
    /// <summary>
    /// Tuning values for vehicles; by default the turning linear speed is half the straight linear
    /// speed.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/GamePlay/VehicleModuleConfig", fileName = "VehicleModuleConfig")]
    public class VehicleModuleConfig : ScriptableObject, IConfig
    {
        public float linearSpeed = 15f;
        public float turnLinearSpeed = 7.5f;
        public float turnAngleSpeed = 90f;
        public float waitTime = 0.1f;
        public Vehicle[] teacherCars;
        public Vehicle[] buses;
        public Vehicle[] passerbyCars;
        public int passerbyCount = 10;
        public VehiclePathNode nodePrefab;
        [WorldNs.FurnitureSelector] public long carParkGateFurniture;
        [WorldNs.FurnitureSelector] public long busParkFurniture;
        public float dynamicLinkAngleThreshold;
        public CommutingTypeConfig[] commutingTypeConfigs;
    }

    /// <summary>
    /// Display text and icon for one commuting type.
    /// </summary>
    [Serializable][I18nText] public class CommutingTypeConfig
    {
        public CommutingType type;
        public I18nText text;
        public Sprite icon;
    }

    /// <summary>
    /// Node in the vehicle path graph; its outgoing links live in linkDict, built from targetNodes.
    /// </summary>
    public class VehiclePathNode : MonoBehaviour
    {
        /// <summary>
        /// Cached position that stays at the default value until Refersh runs.
        /// </summary>
        public Vector3 pos { get; private set; }
        public VehiclePathNodeUsage usage;
        public List<VehiclePathNode> targetNodes = new List<VehiclePathNode>();
        public VehicleTurnCurve[] turnCurves;
        public float TurnAngleSpeed = 90f;
        public bool allowMovingTurn;
        public bool UseCustomTurnAngleSpeed;
        /// <summary>
        /// Last vehicle to enter; cleared only when that same vehicle exits, so an exit by another
        /// vehicle leaves it in place.
        /// </summary>
        public Vehicle recentVehicle { get; private set; }
        /// <summary>
        /// This and the next two fields are set at runtime and are not saved with the node.
        /// </summary>
        [NonSerialized]
        public bool isDynamic;
        [NonSerialized]
        public OrganizationalNs.Organization organization;
        [NonSerialized]
        public int spawnAvailableFrame;
        /// <summary>
        /// At most one link per target node, never to itself.
        /// </summary>
        public readonly Dictionary<VehiclePathNode, VehiclePathLink> linkDict = new Dictionary<VehiclePathNode, VehiclePathLink>();

        /// <summary>
        /// Links are built at once, but turn radii are scaled two frames later by the node's world
        /// x scale, once per Awake. Example: radius 4 at lossy scale 0.5 becomes 2.
        /// </summary>
        private void Awake()
        {
            if (targetNodes == null) return;
            foreach (var target in targetNodes)
            {
                AddLink(target);
            }
            // 场景实例化的时候 transform.lossyScale 是不对的
            Singleton<TimerManager>.Instance.AddDelayFrameCall(2, () =>
            {
                foreach (var turnCurve in turnCurves)
                {
                    turnCurve.radius *= transform.lossyScale.x;
                }
            });
            
        }

        public event Action onVehicleEnter;
        public event Action onVehicleExit;


        /// <summary>
        /// Must run on this node before its links are used, since each link measures from the
        /// cached pos; calling it again after the node moves updates the links.
        /// </summary>
        public void Refersh()
        {
            pos = transform.position;
            foreach (var link in linkDict.Values)
            {
                link.Refresh();
            }
        }


        /// <summary>
        /// Null targets, self-links and repeat targets are ignored, which keeps linkDict at one
        /// link per distinct target.
        /// </summary>
        public void AddLink(VehiclePathNode target)
        {
            if (!target) return;
            if (target == this) return;
            if (linkDict.ContainsKey(target)) return;
            linkDict[target] = new VehiclePathLink(this, target);
        }

        /// <summary>
        /// Removes only the built link; targetNodes is left unchanged.
        /// </summary>
        public void RemoveLink(VehiclePathNode target)
        {
            if (!target) return;

            linkDict.Remove(target);
        }

        /// <summary>
        /// Records the vehicle before raising the event, so handlers see it as recentVehicle.
        /// </summary>
        public void OnEnter(Vehicle vehicle)
        {
            recentVehicle = vehicle;
            onVehicleEnter?.Invoke();
        }

        public void OnExit(Vehicle vehicle)
        {
            if (recentVehicle == vehicle)
            {
                recentVehicle = null;
            }

            onVehicleExit?.Invoke();
        }
    }

    /// <summary>
    /// Turn radius used between a pair of nodes; the radius is multiplied by the owning node's
    /// scale after Awake.
    /// </summary>
    [Serializable]
    public class VehicleTurnCurve
    {
        public VehiclePathNode from;
        public VehiclePathNode to;
        public float radius = 4f;
    }

    /// <summary>
    /// Directed edge from one node to another, with geometry filled by Refresh.
    /// </summary>
    public class VehiclePathLink
    {
        public readonly VehiclePathNode currentNode;
        public readonly VehiclePathNode targetNode;

        public Vector3 targetPos { get; private set; }
        public Vector3 direction { get; private set; }
        public float distance { get; private set; }

        public VehiclePathLink(VehiclePathNode currentNode, VehiclePathNode targetNode)
        {
            this.currentNode = currentNode;
            this.targetNode = targetNode;
        }


        /// <summary>
        /// Measures from the source's cached pos to the target's live transform. Source (0,0,0) and
        /// target (3,0,4) give distance 5 and direction (0.6,0,0.8). If either node is missing, the
        /// previous values are kept.
        /// </summary>
        public void Refresh()
        {
            if (!currentNode || !targetNode) return;
            targetPos = targetNode.transform.position;
            var deltaPos = targetPos - currentNode.pos;
            direction = deltaPos.normalized;
            distance = deltaPos.magnitude;
        }
    }

    /// <summary>
    /// Service layer definition; its settings drive population weighting, reminders, build panel
    /// hints and character colours.
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MapData/Facility/FacilityService", fileName = "FacilityService", order = 0)]
    public class FacilityService : RealMapFieldLayer
    {
        public bool useEfficiency = true;
        public int CharacterMatId = 1;
        public InteractiveSlotSelectorV2 slotTypeV2;
        public float TeacherAttenuationCoefficient = 0f;
        public AnimationCurve overwrideInteractSpeedCurve;
        public AnimationCurve CharacterPPTinteractSpeedCurve;

        public float valuescale = 1;
        public bool drawCharacterColor;

        /// <summary>
        /// Read by population weighting, requireProperty filtering and character colouring.
        /// </summary>
        public CharacterCustomPropertyType[] showCharacterPropertTypes;
        public ConditionSelecterV2 drawColorCondition;
        public Gradient colorRamp;
        public float valueoffset = 0;
        /// <summary>
        /// Filters which staff and students count toward population.
        /// </summary>
        public ConditionSelecterV2 clientConditionV2;
        [SerializeField]
        [HideInInspector]
        [Obsolete]
        List<TagNeedServiceCount> TagClientAddeds;

        public bool showReminder;

        public bool requireProperty;
        [OrganizationalNs.OrganizationSelector]
        public long[] recommondedOrgIds;
        public OrganizationType recommonedOrgTab = OrganizationType.All;

        public WorldNs.PlaceableBase.UIPanelType recommondedFurniture;
        [ColorUsage(true, true)]
        public Color CoveredRoomColor = new Color32(0x1A, 0xFF, 0x00, 0xFF);
        [ColorUsage(true, true)]
        public Color UncoveredRoomColor = new Color32(0xFF, 0x1A, 0x00, 0xFF);
        [ColorUsage(true, true)]
        public Color InsufficientColor = Color.red;

        /// <summary>
        /// An id of 0 means the service displays as itself.
        /// </summary>
        [SerializeField]
        [Tooltip("在UI里显示成别的服务, 比如男女厕服务统一显示成如厕服务")]
        [FacilityServiceSelector]
        private long displayAs;

        public bool showLayerInBuildFacility;
        /// <summary>
        /// Colour for characters that fail drawColorCondition; a new value is built on each read.
        /// </summary>
        public Color otherCharacterColor => new Color(0.3f, 0.3f, 0.3f, 1f);
        public I18nText SourceRoomName;

        public bool HideInDataPanel;

        /// <summary>
        /// Returns null when displayAs names an id that is not registered yet or is not a facility
        /// service.
        /// </summary>
        public FacilityService displayedService
        {
            get
            {
                if (displayAs == 0)
                {
                    return this;
                }

                Module<FacilityServiceModule>.Instance.TryGetFacilityServicesById(displayAs, out var displayedService);

                return displayedService;
            }
        }

        /// <summary>
        /// Capacity changes only when the base layer accepts the source, so a rejected add leaves
        /// capacity alone.
        /// </summary>
        public override bool TryAddSource(WorldNs.I_MapFieldSource source)
        {
            if (base.TryAddSource(source))
            {
                if (source is WorldNs.I_ServiceSource i_ServiceSource)
                {
                    Module<FacilityServiceModule>.Instance.ModifyCapacity(i_ServiceSource, this, true);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Mirrors TryAddSource: capacity is subtracted only when the base layer actually removed
        /// the source.
        /// </summary>
        public override bool TryRemoveSource(WorldNs.I_MapFieldSource source)
        {
            if (base.TryRemoveSource(source))
            {
                if (source is WorldNs.I_ServiceSource i_ServiceSource)
                {
                    Module<FacilityServiceModule>.Instance.ModifyCapacity(i_ServiceSource, this, false);
                }

                return true;
            }

            return false;
        }

        public override bool DrawCharacterColor => drawCharacterColor;

        /// <summary>
        /// The first listed property the character has decides the colour; if none is present, the
        /// colour stays gray. Float values map through (value + valueoffset) * valuescale, so 0.2
        /// with offset 0.3 and scale 2 gives 1.0. Bool values map to 1 or 0.
        /// </summary>
        public override Color GetCharacterColor(CharacterEntity entity)
        {
            var passed = true;
            if (drawColorCondition.Condition != null)
                passed = drawColorCondition.Condition.IsPassed(entity);

            Color color = Color.gray;
            if (passed)
            {
                foreach (var type in showCharacterPropertTypes)
                {
                    entity.TryGetCharacterCustomProperty(type, out ICharacterCustomProperty property);
                    if (property != null)
                    {
                        var value = property.Value;
                        if (value is float)
                        {
                            var valueFloat = (float) value;
                            // This property type supplies correctValue in place of the raw value.
                            if (property is CommonCharacterConfigProperty_Float charFloat)
                            {
                                valueFloat = charFloat.correctValue;
                            }
                            color = colorRamp.Evaluate((valueFloat + valueoffset)* valuescale);
                        }
                        if (value is bool)
                        {
                            var valueBool = (bool) value;
                            color = colorRamp.Evaluate(valueBool ? 1 : 0);
                        }
                        break;   
                    }
                }
            }
            else
            {
                color = otherCharacterColor;
            }
            return color;
        }
    }
    
    
    /// <summary>
    /// Organization widget that names the facility service it provides, by id.
    /// </summary>
    [Serializable]
    public class ServiceProviderWidget : OrganizationalNs.OrganizationWidget
    {
        [FacilityServiceSelector]
        public long service;
    }
}
