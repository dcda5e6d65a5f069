/*
 * Stores one game mode's settings as an editor-created asset: its mode type, localized and
 * fallback names, maps, semester, opening events, organization graph, technology config, initial
 * buildings, furniture, organizations, technologies, items, ground, wall, courses, forces, subsidy
 * and school score. It has no logic and only carries data. Deriving from Odin's
 * SerializedScriptableObject lets Odin serialize field types that Unity's own serializer cannot
 * handle.
 */
using System.Collections.Generic;
using Zennerix;
using Zennerix.GameItemSystem;
using Zennerix.Map.Object;
using Zennerix.SemesterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.TechnologyNs;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using UnityEngine;

/// <summary>
/// Adds this menu path to the editor's Create Asset menu, and names new assets GameModeConfig.
/// </summary>
[CreateAssetMenu(fileName = "GameModeConfig", menuName = "DataTable/System/GameModeConfig")]
public class GameModeConfig : SerializedScriptableObject
{
    public GameModeType GameModeType;
    public I18nText ModeI18n;
    public string FallbackName;
    [I18nText] public MapConfig[] MapConfigs;
    public Semester ActiveSemester;
    public List<EventGroup> StartEvent;
    public OrganizationGraph InitialOriginalGraph;
    public TechnologyConfig TechnologyConfig;
    [BuildingStyleSelecter()] public int[]       initialBuildingStyle;
    public         FurnitureIdGroup[] initialFurnitureId;
    [OrganizationSelector()] 
    public List<long>         InitialOrganizationIds;
    [TechnologySelecter()]
    public List<long>         initialTechnologies;
    public List<GameItemGroup> initialGameItem;
    public List<GameItem>      initialSaleableItems;
    public List<GameItem>      initialManagermentCoreItems;
    public GroundGroup         initialGround;
    public WallGroup           InitialWall;
    public bool                haveFirstSubsidy;
    public int                 FirstSubsidyMoneyCount;
    [CourseSelector()]
    public List<long> InitialCourses;
    [ProjectSchoolNs.CourseNs.procedureStructureSelector()]
    public List<long> InitialProcedureStructure;
    public List<OtherForces> inltialForce;
    public bool isSandBox;
    public int InitSchoolScore;
}
