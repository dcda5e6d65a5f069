using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// 动态对象包裹器接口，用于提供动态操作对象的能力
/// </summary>
public interface IDynamicObjectWrapper
{
    /// <summary>
    /// 被包裹的目标对象（可读写）
    /// </summary>
    object Target { get; set; }
    Type Type { get; }
    /// <summary>
    /// 被包裹的对象（自动根据Target类型返回Unity对象或序列化对象）
    /// </summary>
    object DO { get; }

    /// <summary>
    /// 尝试获取成员值（字段/属性）
    /// </summary>
    /// <param name="memberName">成员名称</param>
    /// <param name="value">获取到的值</param>
    /// <param name="valueType">值类型</param>
    /// <returns>是否成功获取</returns>
    bool TryGet(string memberName, out object value, Type valueType);

    /// <summary>
    /// 尝试设置成员值（字段/属性）
    /// </summary>
    /// <param name="memberName">成员名称</param>
    /// <param name="value">要设置的值</param>
    /// <returns>是否成功设置</returns>
    bool TrySet(string memberName, object value);

    /// <summary>
    /// 尝试调用带返回值方法
    /// </summary>
    /// <param name="methodName">方法名称</param>
    /// <param name="args">方法参数</param>
    /// <param name="result">方法返回值</param>
    /// <returns>是否成功调用</returns>
    bool TryInvoke(string methodName, object[] args, out object result, Type returnType);

    /// <summary>
    /// 创建新的实例
    /// </summary>
    /// <param name="args">构造参数</param>
    /// <returns>新实例</returns>
    object CreateNewInstance(params object[] args);
}
public interface IValueModifierHistoryHandler
{
    void AddHistory(string text, string icon = "");
}
public interface I_ElementGroup
{
    event Action onElementChanged;
    string groupName { get; }
    Sprite icon { get; }
    int Count { get; }
    void GetElements(ICollection<object> collection);
}
public struct EmoteBlock
{
    public int Id;
    public Sprite icon;
}
public interface I_SelectableOctreeAgent
{
    ProjectSchoolNs.WorldNs.I_Selecteable Selectable { get; }
}
public interface I_CustomInspectorObject : ProjectSchoolNs.WorldNs.I_Selecteable, I_SelectableOctreeAgent
{
    string GetCustomInspectorPath { get; }
    void SetPanelData(ProjectSchoolNs.UINs.UIPanelBase panel);
}
internal interface I_CustomInspectorProvider
{
    GameObject GetInspector();
}

public interface I_FinancialUser
{
    string GetFinancialName();
}
public interface I_FurnitureProvider
{
    int HaveFurniture(FurnitureTypeSelectorV2 furniture);
}
public interface I_DisplayableItem
{
    public GameObject CreateUIItem(Transform root, string templete = null);
}
internal interface I_MissionElement
{
    Zennerix.MissionSystem.MissionGrph mission { get; set; }
}
public enum GameModeType
{
    CareerMode,
    SandboxMode,
}
public static class MathConstValue
{
    public const float LessonTeachMultiplier = 0.0033333334f;
    public const float TeacherCultivationMultiplier = 0.0033333334f;
    public const float TeacherRemediationMultiplier = 0.0033333334f;
    public const float StudentSatisfactionMultiplier = 0.0033333334f;
    public const float ActivitySatisfactionMultiplier = 0.0033333334f;
    public const float ResearchMultiplier = 0.002f;
    public const float fullScore = 120f;
    public const int standardLessonAbilitySurplus = 30;
    public const float StudentLessonBrightnessEffect = -5f;
    public const float StudentLessonCleanlinessEffect = -5f;
    public const float hungerRate = 0.00066f;
    public const float thirstyRate = 0.0011f;
    public const float ShitRate = 0.7f;
    public const float fatRate = 0.01f;
    public const float recreationRate = 0.0001f;
    public const float satisfactionCoefficientFast = 0.8f;
    public const float satisfactionCoefficientSlow = 0.4f;
    public const float StudentEnterSatisfactionRate = 0.001f;
    public const float TeacherEnterSatisfactionRate = 0.0005f;
    public const float dirtyToleranceRate = 0.003f;
    public const float OutsideCleanliness = 0.55f;
    public const float eyeUseRate = 0.01f;
}
namespace ActorFinder
{
    public enum ActorCharacterAgentState
    {
        /// <summary>没有座位</summary>
        empty,
        /// <summary>不允许进入，也不需要坐下</summary>
        block,
        /// <summary>正在移动之中，位置不是固定的</summary>
        moving,
        /// <summary>允许进入等候</summary>
        waiting,
        unknown,
    }
    public interface I_ActorFindConfig
    {
        public HashSet<Zennerix.CharacterSystem.CharacterEntity> GetActorList(int count = -1, Vector3 position = default);
    }
}
public enum ModifyType : int
{
    /// <summary>
    /// 快编辑对象的值使用
    /// </summary>
    Base,
    /// <summary>
    /// 加法
    /// </summary>
    Add,
    /// <summary>
    /// 减法
    /// </summary>
    Subtract,
    /// <summary>
    /// 乘法
    /// </summary>
    Percent,
    /// <summary>
    /// 线性运算：b*x+a
    /// </summary>
    Line,
    /// <summary>
    /// 兼容旧版的特殊运算
    /// </summary>
    abilitySurplus,
    finalValue,
    force0
}
namespace BehaviourNs
{
    /// <summary>
    /// 表示一个持有节点行为器对象
    /// </summary>
    public interface IBootableNodeBehaviour : INodeBehaviour
    {
        void Init();
        void Release();
    }
    /// <summary>
    /// 表示一个持有图行为器对象
    /// </summary>
    public interface IBootableGraphBehaviour : IGraphBehaviour
    {
        void Init();
        void Release();
    }
    /// <summary>
    /// 表示一个节点，该节点能被运行
    /// </summary>
    public interface IExecutableNode
    {
        INodeBehaviour CreateBehaviour(IGraphBehaviour graphBehaviour);
    }

    /// <summary>
    /// 图行为器<br />
    /// 每一个对象都要持有该对象构建的<seealso cref="INodeBehaviour"/>操作接口，并根据结构组建操作逻辑
    /// </summary>
    public interface IGraphBehaviour
    {
        /// <summary>
        /// 基于哪个动态图运作
        /// </summary>
        XNode.NodeGraph Graph { get; }
        /// <summary>
        /// 持有节点行为
        /// </summary>
        IReadOnlyList<INodeBehaviour> NodeBehaviours { get; }
        /// <summary>
        /// 查询节点行为
        /// </summary>
        /// <param name="node">节点</param>
        /// <returns>节点行为</returns>
        INodeBehaviour GetNodeBehaviour(XNode.Node node);
    }
    /// <summary>
    /// 节点行为器
    /// </summary>
    public interface INodeBehaviour
    {
        /// <summary>
        /// 节点ID
        /// </summary>
        int Id { get; set; }
        /// <summary>
        /// 节点所在图
        /// </summary>
        IGraphBehaviour GraphBehaviour { get; }
        /// <summary>
        /// 所在节点
        /// </summary>
        XNode.Node Node { get; }
        /// <summary>
        /// 初始化节点行为器和节点
        /// </summary>
        /// <param name="graphBehaviour">所在图</param>
        /// <param name="node">所在节点</param>
        void InitGraphBehaviourAndNode(IGraphBehaviour graphBehaviour, XNode.Node node);

        /// <summary>
        /// 从节点中获取值
        /// </summary>
        /// <param name="nodePort">节点端口</param>
        /// <returns>值</returns>
        public object GetValue(XNode.NodePort nodePort);
    }
    public interface INodeOperator
    {
        XNode.NodeGraph NodeGraph { get; }
        /// <summary>
        /// 获取输入值
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="portName">端口名</param>
        /// <param name="fallback">失联时的回退值，会依次查询，直到查找到的值不是空为止</param>
        /// <returns>数组值</returns>
        T[] GetInputValues<T>(string portName, params T[] fallback);
        /// <summary>
        /// 获取输入值
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="portName">端口名</param>
        /// <param name="defaultValue">失联时的回退值</param>
        /// <returns>值</returns>
        T GetInputValue<T>(string portName, T defaultValue = default);
    }
    public interface IResettableNodeBehaviour : INodeBehaviour
    {
        void Reset();
    }
    public interface IResettableGraphBehaviour : IGraphBehaviour
    {
        void Reset();
    }
}
/// <summary>
/// 在场景图标Layer
/// </summary>
[Flags]
public enum SceneIconLayer : int
{
    None = 0,
    Default = 1 << 0,
    CharacterMark = 1 << 1,
    SatisfactionIcon = 1 << 2,
    All = 0x7fffffff,
}
public enum ClassifyType
{
    None,
    Job,
    JobSlotType,
    Class,
    Grade,
    Club,
    TeacherCategory,
    Organization,
    OtherStaffType,
    Major,
    Dormitory,
    CharacterList,
}
/// <summary>
/// 逻辑运算类型
/// </summary>
public enum ConditionCheckType
{
    /// <summary>逻辑运算或</summary>
    Or,
    /// <summary>逻辑运算与</summary>
    AND,
    /// <summary>逻辑运算非</summary>
    NOT
}
public enum RandomNameType
{
    none,
    schoolName,
    maleName,
    femaleName,
    catName,
}
public enum PointCheckResult
{
    /// <summary>
    /// 投放失败
    /// </summary>
    Fail,
    /// <summary>
    /// 投放成功
    /// </summary>
    Success,
    /// <summary>
    /// 位置已经被使用了
    /// </summary>
    Duplicate,
}
/// <summary>
/// 评级等级
/// </summary>
public enum LevelRank
{
    /// <summary>
    /// 极低
    /// </summary>
    verylow,
    /// <summary>
    /// 低
    /// </summary>
    low,
    /// <summary>
    /// 中等
    /// </summary>
    middle,
    /// <summary>
    /// 高
    /// </summary>
    high,
    /// <summary>
    /// 极高
    /// </summary>
    veryhigh,
}
[Flags]
public enum CharacterFilter
{
    None = 0,
    InDispatch = 1 << 0,
}
[Flags]
public enum CharacterJobCondition
{
    President = 1 << 0,
    Student = 1 << 1,
    Teacher = 1 << 2
}
[Flags]
public enum MapLayer
{
    none = 0,
    /// <summary>
    /// 家具
    /// </summary>
    Furniture = 1 << 1,
    /// <summary>
    /// 墙纸
    /// </summary>
    WallPaper = 1 << 2,
    /// <summary>
    /// 窗户
    /// </summary>
    Window = 1 << 3,
    /// <summary>
    /// 房间
    /// </summary>
    Room = 1 << 4,
    /// <summary>
    /// 工坊设施
    /// </summary>
    Facility = 1 << 5,
    /// <summary>
    /// 主建筑
    /// </summary>
    Building = 1 << 6,
    /// <summary>
    /// 角色
    /// </summary>
    Character = 1 << 7,
    /// <summary>
    /// 环事件圆圈
    /// </summary>
    EventCircle = 1 << 8,
    /// <summary>
    /// 组织结构
    /// </summary>
    Organization = 1 << 9,
    /// <summary>
    /// 户外
    /// </summary>
    Land = 1 << 10,
    /// <summary>
    /// 任何其他东西
    /// </summary>
    Other = 1 << 11,
    /// <summary>
    /// 路
    /// </summary>
    Road = 1 << 12,
    /// <summary>
    /// 物体
    /// </summary>
    GameItem = 1 << 13,
    /// <summary>
    /// 多个家具组
    /// </summary>
    FunrnitureGroup = Furniture | WallPaper | Window,
    /// <summary>
    /// All, Default and Deletable share the same value, so they cannot be told apart.
    /// </summary>
    All = 0x7fffffff,
    Default = 0x7fffffff,
    Deletable = 0x7fffffff,

}
[Flags]
public enum PartMask : int
{
    Hair = 1 << 1, upper = 1 << 2, lower = 1 << 3, shoe = 1 << 4,
    Eye = 1 << 5, Mouth = 1 << 6,
    Head = 1 << 7,
    coat = 1 << 9, hat = 1 << 10, glass = 1 << 11, mustache = 1 << 12, otherDecorate = 1 << 13,
    decorate = glass | mustache | otherDecorate, all = Hair | upper | lower | shoe |
        Eye | Mouth | Head | coat | hat | glass | mustache | otherDecorate
}
/// <summary>
/// 修改器单位标记
/// </summary>
internal interface I_PropertyNode
{
    /// <summary>
    /// 获取类型文本
    /// </summary>
    /// <returns></returns>
    public string GetTypeText();
    /// <summary>
    /// 获取和类型文本相关的表情字符
    /// </summary>
    /// <returns></returns>
    public string GetTypeEmoji();
}
namespace Fenbemex
{
    /// <summary>
    /// 时间部位
    /// </summary>
    public enum DayOfWeek
    {
        /// <summary>
        /// 周日
        /// </summary>
        Sunday,
        /// <summary>
        /// 周一
        /// </summary>
        Monday,
        /// <summary>
        /// 周二
        /// </summary>
        Tuseday,
        /// <summary>
        /// 周三
        /// </summary>
        Wednesday,
        /// <summary>
        /// 周四
        /// </summary>
        Thursday,
        /// <summary>
        /// 周五
        /// </summary>
        Fridey,
        /// <summary>
        /// 周六
        /// </summary>
        Saturday,
    }
    /// <summary>
    /// 时间构成
    /// </summary>
    public enum TimePart
    {
        Year,
        Month,
        Day,
        Hour,
        Minute,
        Second,
        Millisecond,
        /// <summary>
        /// 周几
        /// </summary>
        DayOfWeek,
        /// <summary>
        /// 一年中的第几天
        /// </summary>
        DayOfYear,
        /// <summary>
        /// 游戏中的第几天
        /// </summary>
        DayOfWorld,
    }
}
/// <summary>
/// 值条件
/// </summary>
public enum ValueConditionType
{
    /// <summary>
    /// 是否大于
    /// </summary>
    greaterThan,
    /// <summary>
    /// 是否小于
    /// </summary>
    lesserThan,
    /// <summary>
    /// 是否等于
    /// </summary>
    equals,
}
/// <summary>
/// 场景图标元素状态
/// </summary>
public enum SceneIconElementGroupState
{
    enter,
    keep,
    exit,
    closed,
}
public enum SelectSlotState
{
    Normal,
    Warnning,
    Error,
}
public enum SelfState
{
    PresidentConfig, SchoolConfig
}
public enum Comparision
{
    Equal,
    NotEqual,
    Greater,
    GreaterOrEqual,
    Less,
    LessOrEqual,
}
/// <summary>
/// 适用对象类别
/// </summary>
public enum SuitableGroupType
{
    All,
    Students,
    Teachers,
    OtherStaff,
    AllStaff,
    None,
}
[Flags]
public enum GradeCondition
{
    /// <summary>
    /// lv0 starts at bit 1, so all is 30 and bit 0 is never used.
    /// </summary>
    all = lv0 | lv1 | lv2 | lv3,
    lv0 = 1 << 1,
    lv1 = 1 << 2,
    lv2 = 1 << 3,
    lv3 = 1 << 4
}
/// <summary>
/// 课程类型
/// </summary>
public enum CourseType
{
    BaseCourse,
    Comprehensive,
    Matin,
    Activities,
    other,
}
namespace CharacterBehaviour
{
    [ProjectSchoolNs.I18nText(true)]
    public interface CharacterStatus
    {
        Zennerix.CharacterSystem.Emote GetEmote { get; }
        string key { get; }
        float priority { get; }

        CharacterButtonConfig[] ButtonsConfig { get; }
        Zennerix.CharacterSystem.CharacterEntity character { get; set; }
        string textCmoounicateData { get; }
        float duration { get; }
        /// <summary>
        /// 兼容旧版数据
        /// </summary>
        float StartTime { get; set; }
        void StartStatus();
        void EndStatus();
    }
    public enum DestinationType
    {
        GameObject,
        Facility,
        Furniture,
        Slot,
        ClassSit,
        empty1,
        Point,
        StaticPosition,
        Character,
        FollowableTarget,
        none,
        FacilityDoor,
    }
    public interface ICharacterSubBehaviour
    {
        ProjectSchoolNs.CharacterNs.BehaviourNs.ICharacterBehaviourGraphBehaviour Behaviour { get; }
        ProjectSchoolNs.CharacterNs.BehaviourNs.ICharacterBehaviorFlowNodeBehaviour CurrentNodeBehaviour { get; }
        void Update();
        void End();
    }
    public interface IResetableNode
    {
        void Reset();
    }
}
namespace EventCircle
{
    public enum EventCircleState
    {
        sleep,
        findPlace,
        recruiting,
        playing,
        ended,
        fail,
        canceled,
        coolDown,
    }
    public enum EventCircleType
    {
        normal,
        worried,
        bully,
        Social,
        lession,
        Recreation,
        emergency,
        protest,
        cutscene,
        festival,
        speech,
        wonder,
        clubActivity,
    }
}
namespace Zennerix
{
    /// <summary>
    /// 方向为四方向 适用于多数场景
    /// </summary>
    public enum FourDirIndex
    {
        forward,
        right,
        back,
        left,
        /// <summary>
        /// These names share values with forward, right, back and left, so North and forward are
        /// equal.
        /// </summary>
        North = 0,
        East = 1,
        South = 2,
        West = 3
    }
    public enum FourDirAxis
    {
        None = 0,
        PositiveZ = 1 << 0,
        PositiveX = 1 << 1,
        /// <summary>
        /// Bit 2 is skipped, so these values are not consecutive bits.
        /// </summary>
        NegativeZ = 1 << 3,
        NegativeX = 1 << 4,
    }
    /// <summary>
    /// 世界八方向 正面为North
    /// </summary>
    public enum WorldEightDirAxis
    {
        East = 1 << 0,
        EastNorth = 1 << 1,
        North = 1 << 2,
        NorthWest = 1 << 3,
        West = 1 << 4,
        WestSouth = 1 << 5,
        South = 1 << 6,
        SouthEast = 1 << 7,
    }
    public enum SixDirAxis
    {
        PositiveX = 1 << 0,
        PositiveY = 1 << 1,
        PositiveZ = 1 << 2,
        NegativeX = 1 << 3,
        NegativeY = 1 << 4,
        NegativeZ = 1 << 5
    }
}
public interface IClipBehaviour
{
    public void SetClipAsset(IClipAsset clipAsset);
    public void SetTimeClip(UnityEngine.Timeline.TimelineClip clip);
    public void SetCharacterBindingData(List<Zennerix.CharacterSystem.CharacterEntity> characters);
    public void SetGameObject(GameObject gameObject);
}
/// <summary>
/// 随机行为项
/// </summary>
[Serializable]
public struct RandomBehaviourItem
{
    public float weight;
    [ProjectSchoolNs.CharacterNs.CharacterBehaviourSelecter]
    public long behaviourID;
}
/// <summary>
/// 随机环发生器
/// </summary>
[Serializable]
public struct RandomEventCircleItem
{
    public float weight;
    [ProjectSchoolNs.EventCircleNs.EventCircleSelector]
    public long id;
}

public interface RecourdableStateDataInterface
{
    List<RecourdableStateElement> DataList { get; }
    Recourdable recourdable { get; }
    RecourdableStateElement EvaluateData(float time);
}
public interface RecourdableEventDataInterface
{
    List<RecourdableEventElement> DataList { get; }
    Recourdable recourdable { get; }
}

namespace FrameworkNs.MiniGameNs.Dispatch
{
    struct OptionData
    {
        public string desrciption;
        public OptionResultData[] subs;
    }
}

[Serializable]
public struct SchoolUpgradeInfo
{
    public int Level;
    public float LevelProgress;
    public int Exp;
    public int NextExp;
}
namespace Zennerix.CharacterSystem
{
    public enum CommutingType
    {
        //每日步行
        Foot,
        //每日骑自行车
        Bicycle,
        //乘坐公共汽车
        Bus,
        //乘坐地铁
        Subway,
        //乘坐个人车辆
        PrivateCar,
        //禁止出入(通常是留宿)
        //相当于删除CharacterBehaviourAttendance
        Stay = 6,
        //飞机
        Airplane,
        MajorPublicInstitution,
        Unset,
    }
    public enum Emote
    {
        /// <summary>
        /// 无聊，普通
        /// </summary>
        Normal,
        /// <summary>
        /// 高兴
        /// </summary>
        Happy,
        /// <summary>
        /// 有趣
        /// </summary>
        Fun,
        /// <summary>
        /// 不高兴
        /// </summary>
        Unhappy,
        /// <summary>
        /// 伤心
        /// </summary>
        Sad,
        /// <summary>
        /// 生气
        /// </summary>
        Angry,
        /// <summary>
        /// 惊讶
        /// </summary>
        Surprised,
        /// <summary>
        /// 害怕
        /// </summary>
        Fear,
        /// <summary>
        /// 惊叹
        /// </summary>
        Amazing,
        /// <summary>
        /// 头晕
        /// </summary>
        Dizziness,
        /// <summary>
        /// 困
        /// </summary>
        Numb,
        /// <summary>
        /// 喜欢
        /// </summary>
        Love,
        /// <summary>
        /// 害羞
        /// </summary>
        shy,
        /// <summary>
        /// 瞎了
        /// </summary>
        die,
        /// <summary>
        /// 震惊 疑惑
        /// </summary>
        confused,
    }

    public enum AnimationMode
    {
        /// <summary>
        /// 自动刷新Animator
        /// </summary>
        AutoUpdate = 0,
        /// <summary>
        /// 使用Animator手动刷新
        /// </summary>
        ManualUpdate = 1,
        /// <summary>
        /// 使用动画帧直接绘制（用于优化）
        /// </summary>
        UseStaticKey = 2
    }
    public enum BasePropertyType
    {
        Perceptivity,
        Intelligence,
        Memory,
        Corporeity,
    }
}
