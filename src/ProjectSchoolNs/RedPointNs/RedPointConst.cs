using System.Runtime.CompilerServices;
using FrameworkNs.RedPointNs;

namespace ProjectSchoolNs.RedPointNs
{
    /// <summary>
    /// 小红点路径常量
    /// </summary>
    public class RedPointConst
    {
        /// <summary>
        /// 建造
        /// </summary>
        public const string Build = "Build";
        
        /// <summary>
        /// 建筑
        /// </summary>
        public const string Build_Building = "Build.Building";
        
        /// <summary>
        /// 建造-建筑-单个
        /// </summary>
        public const string Build_Building_Obj = "Build.Building.{0}";
        
        /// <summary>
        /// 设施
        /// </summary>
        public const string Build_Facility = "Build.Facility";
        /// <summary>
        /// 建造-结构-类型
        /// </summary>
        public const string Build_Structure = "Build.Structure.{0}";
        /// <summary>
        /// 建造-设施-类型
        /// </summary>
        public const string Build_Facility_Type = "Build.Facility.{0}";

        /// <summary>
        /// 建造-设施-类型-单个
        /// </summary>
        public const string Build_Facility_Type_Id = "Build.Facility.{0}.{1}";
        
        /// <summary>
        /// 家俱
        /// </summary>
        public const string Build_Furniture = "Build.Furniture";
        
        /// <summary>
        /// 建造 家俱 {0}类型
        /// </summary>
        public const string Build_Furniture_Type = "Build.Furniture.{0}";
        
        /// <summary>
        /// 建造-家俱-类型-单个
        /// </summary>
        public const string Build_Furniture_Type_Id = "Build.Furniture.{0}.{1}";
        
        /// <summary>
        /// {0}对应预制体ID
        /// </summary>
        public const string BuildMode_Furniture_Obj = "BuildMode.Furniture.{0}";
        
        /// <summary>
        /// 建筑模式-家俱标签
        /// </summary>
        public const string BuildMode_FurnitureTab_Type = "BuildMode.FurnitureTab.{0}";
        
        /// <summary>
        /// 建造-楼层-类型{0}家俱可能是这个类型的{1}特殊家俱标识
        /// </summary>
        public const string BuildS_F_F_EspecialFurniture = "BuildS.{0}.Furniture.especial";
        /// <summary>
        /// 建造-楼层-类型{0}家俱可能是这个类型的{1}特殊家俱标识
        /// </summary>
        public const string BuildS_F_F_EspecialFurniture_F = "BuildS.{0}.Furniture.especial.{1}";
        /// <summary>
        /// 环境
        /// </summary>
        public const string Build_Envirounment = "Build.Envirounment";
        /// <summary>
        /// 建造-楼层-家俱-{0}地面{1}
        /// </summary>
        public const string Build_EnvirounmentGround_Obj = "Build.Envirounment.Ground.{0}";
        
        /// <summary>
        /// 建造-楼层-家俱-{0}墙面{1}
        /// </summary>
        public const string Build_EnvirounmentWall_Obj = "Build.Envirounment.Wall.{0}";


        #region 组织
        /// <summary>
        /// 组织
        /// </summary>
        public const string Organization = "Organization";

        /// <summary>
        /// 组织-状态
        /// </summary>
        public const string Organization_S = "Organization.State";
        /// <summary>
        /// {0}楼层ID
        /// </summary>
        public const string Organization_S_O = "Organization.State.{0}";

        /// <summary>
        /// 将区域显示 使用数字
        /// {0}楼层ID {1}TypeId
        /// </summary>
        public const string Organization_S_O_T = "Organization.State.{0}.{1}";


        /// <summary>
        /// 必做问题 
        /// {0}楼层ID 
        /// </summary>
        public const string Organization_S_O_T_NecessaryProblem = "Organization.State.{0}.3.NecessaryProblem";
        
        /// <summary>
        /// 未被分配教室的成员
        /// {0}楼层ID 1.NoMember
        /// {1}教室ID 
        /// </summary>
        public const string Organization_S_O_T_NoMember_J = "Organization.State.{0}.1.NoMember.{1}";
        
        /// <summary>
        /// 主管会出现的食堂
        /// {0}楼层ID 1.Manage
        /// {1}食堂ID 
        /// </summary>
        public const string Organization_S_O_T_Manage_J_Exceptions = "Organization.State.{0}.1.Manage.{1}.Exceptions";
        
        /// <summary>
        /// 主管会出现的食堂
        /// {0}楼层ID 1.Manage
        /// {1}食堂ID 
        /// </summary>
        public const string Organization_S_O_T_Manage_J_Crashes = "Organization.State.{0}.1.Manage.{1}.Crashes";
        
        /// <summary>
        /// 光照
        /// {0}楼层ID 0.Env
        /// </summary>
        public const string Organization_S_O_T_Env_Brightness = "Organization.State.{0}.0.Env.Brightness";
        /// <summary>
        /// 美观度
        /// {0}楼层ID 0.Env
        /// </summary>
        public const string Organization_S_O_T_Env_Beautiful = "Organization.State.{0}.0.Env.Beautiful";
        
        /// <summary>
        /// 干净度
        /// {0}楼层ID 0.Env
        /// </summary>
        public const string Organization_S_O_T_Env_Cleaness = "Organization.State.{0}.0.Env.Cleaness";

        
        /// <summary>
        /// 温度
        /// {0}楼层ID 0.Env
        /// </summary>
        public const string Organization_S_O_T_Env_Temperature_Hot = "Organization.State.{0}.0.Env.Temperature.Hot";

        /// <summary>
        /// 温度
        /// {0}楼层ID 0.Env
        /// </summary>
        public const string Organization_S_O_T_Env_Temperature_Cold = "Organization.State.{0}.0.Env.Temperature.Cold";
        #endregion

        #region 科技
        /// <summary>
        /// 科技
        /// </summary>
        public const string Technology = "Technology";

        /// <summary>
        /// 小红点：科技类型
        /// </summary>
        public const string Technology_Type = "Technology.{0}";

        /// <summary>
        /// 小红点：科技类型-单个
        /// {0}科技类型  
        /// {1}TypeID
        /// </summary>
        public const string Technology_Type_Obj = "Technology.{0}.{1}";

        /// <summary>
        /// 科技还未研究
        /// </summary>
        public const string Technology_NotResearch = "Technology.NotResearch";
        
        #endregion

        #region 课程表
        
        /// <summary>
        /// 课程表
        /// </summary>   
        public const string ClassSchedule = "ClassSchedule";
        
        
        /// <summary>
        /// 课程表 课程
        /// </summary>   
        public const string ClassSchedule_Course = "ClassSchedule.Course";
        
        /// <summary>
        /// Course entry. {0} is filled in by string.Format through the helper overloads.
        /// </summary>
        public const string ClassSchedule_Course_Id = "ClassSchedule.Course.{0}";
        
        /// <summary>
        /// 楼层
        /// </summary>   
        public const string ClassSchedule_S = "ClassSchedule.S";
        
                
        /// <summary>
        /// 课程安排
        /// </summary>   
        public const string ClassSchedule_S_C = "ClassSchedule.S.{0}";
        
        
        /// <summary>
        /// 没有选择课程
        /// </summary>   
        public const string ClassSchedule_S_C_NoSchedule = "ClassSchedule.S.{0}.NoSchedule";
        
        /// <summary>
        /// 缺少资质教师
        /// 区域-科目
        /// </summary>   
        public const string ClassSchedule_S_C_AbilityDeficiency_T = "ClassSchedule.S.{0}.AbilityDeficiency.{1}";
        
        /// <summary>
        /// 上次未通过考试，需要提示补考
        /// </summary>   
        public const string ClassSchedule_S_C_UnPassExam = "ClassSchedule.S.{0}.UnPassExam";
        
        /// <summary>
        /// 主ID
        /// 楼层
        /// 课程
        /// </summary>   
        public const string ClassSchedule_S_C_S = "ClassSchedule.S.{0}.{1}";
        
        /// <summary>
        /// 主ID
        /// 楼层 课程 没有科技锁定
        /// </summary>   
        public const string ClassSchedule_S_C_S_Lock = "ClassSchedule.S.{0}.{1}.Lock";
        
        /// <summary>
        /// 主ID
        /// 楼层 课程 没有教师
        /// </summary>   
        public const string ClassSchedule_S_C_S_NoTeacher = "ClassSchedule.S.{0}.{1}.NoTeacher";
        
        /// <summary>
        /// 主ID
        /// 楼层 课程 没有教室
        /// </summary>   
        public const string ClassSchedule_S_C_S_F = "ClassSchedule.S.{0}.{1}.Facility";
        
        /// <summary>
        /// 主ID
        /// 楼层 课程 没有教室
        /// </summary>   
        public const string ClassSchedule_S_C_S_F_NoFacility = "ClassSchedule.S.{0}.{1}.Facility.NoFacility";

        /// <summary>
        /// 没有教室的位置
        /// 主ID
        /// 楼层 课程
        /// </summary> 
        public const string ClassSchedule_S_C_S_F_NoPosition = "ClassSchedule.S.{0}.{1}.Facility.NoPosition";
        
        #endregion
        #region 教学
        
        /// <summary>
        /// 教学管道
        /// </summary>  
        public const string TeachingPipeline = "Schedule.Class.Pipeline";
        
        /// <summary>
        /// 教学管道待解锁
        /// </summary>  
        public const string TeachingPipelineUnlock = "Schedule.Class.UnlockPipeline";
        
        /// <summary>
        /// 
        /// 教学管道id
        /// </summary>  
        public const string TeachingPipelineObj = "Schedule.Class.Pipeline.{0}";
        
        #endregion

        #region 学生面板
        
        /// <summary>
        /// 学生面板
        /// </summary>
        public const string StudentPanel = "StudentPanel";
        
        /// <summary>
        /// 学生面板 有分班
        /// </summary>
        public const string StudentPanel_Gride1 = "StudentPanel.Gride1";
        
        /// <summary>
        /// 学生面板 没有分班
        /// </summary>
        public const string StudentPanel_Gride2 = "StudentPanel.Gride2";
        
        /// <summary>
        /// 学生面板 实习生
        /// </summary>
        public const string StudentPanel_Gride3 = "StudentPanel.Gride3";


        /// <summary>
        /// 学生面板 有分班
        /// : ID 年级类
        /// </summary>
        public const string StudentPanel_Gride1_Obj = "StudentPanel.Gride1.{0}";
        
        /// <summary>
        /// 学生面板 没有分班
        /// : ID 年级类
        /// </summary>
        public const string StudentPanel_Gride2_Obj = "StudentPanel.Gride2.{0}";
        
        /// <summary>
        /// 学生面板 实习生
        /// : ID 年级类
        /// </summary>
        public const string StudentPanel_Gride3_Obj = "StudentPanel.Gride3.{0}";
        
        
        /// <summary>
        /// 教师面板
        /// </summary>
        public const string TeacherPanel = "TeacherPanel";
        
        
        /// <summary>
        /// 教师面板
        /// 以id结尾
        /// </summary>
        public const string TeacherPanel_Obj = "TeacherPanel.{0}";
        
        #endregion

        #region 金钱
        /// <summary>
        /// 金钱
        /// </summary>
        public const string Money = "Money";
        #endregion

        #region 人员面板
            
        /// <summary>
        /// 招募面板
        /// </summary>
        public const string RecruitPanel = "RecruitPanel";
                    
        /// <summary>
        /// 学生招募
        /// </summary>
        public const string RecruitPanel_NewStudentPanel = "RecruitPanel.NewStudentPanel";
        
        /// <summary>
        /// 学生招募
        /// </summary>
        public const string RecruitPanel_NewStudentPanel_Obj = "RecruitPanel.NewStudentPanel.{0}";
        
        
        /// <summary>
        /// 学生招募
        /// </summary>
        public const string NoActiveStudentSource = "RecruitPanel.NewStudentPanel.NASS";
        
        /// <summary>
        /// 教师招募
        /// </summary>
        public const string RecruitPanel_NewTeacherPanel = "RecruitPanel.NewTeacherPanel";
        
        /// <summary>
        /// 教师招募
        /// </summary>
        public const string RecruitPanel_NewTeacherPanel_Obj = "RecruitPanel.NewTeacherPanel.{0}";
        
        /// <summary>
        /// 行政招募
        /// </summary>
        public const string RecruitPanel_NewOtherStaffPanel = "RecruitPanel.NewOtherStaffPanel";
        
        /// <summary>
        /// 行政招募
        /// </summary>
        public const string RecruitPanel_NewOtherStaffPanel_Obj = "RecruitPanel.NewOtherStaffPanel.{0}";
        
        /// <summary>
        /// 直播间列表用户
        /// </summary>
        public const string RecruitPanel_LiveUserPanel = "LiveUserPanel";
        
        /// <summary>
        /// 直播间列表用户
        /// </summary>
        public const string RecruitPanel_LiveUserPanel_Obj = "LiveUserPanel.{0}";
        
        #endregion
        
        

        #region 调度面板

        /// <summary>
        /// 调度面板
        /// </summary>
        public const string DispatchPanel = "DispatchPanel";
        

        /// <summary>
        /// 解锁地图
        /// </summary>
        public const string DispatchPanel_MapUnlock = "DispatchPanel.MapUnlock";
        
        /// <summary>
        /// {0}为楼层的SCENE_ID号
        /// </summary>
        public const string DispatchPanel_MapUnlock_Index = "DispatchPanel.MapUnlock.{0}";

        /// <summary>
        /// 解锁新地图
        /// </summary>
        public const string DispatchPanel_NewEvent = "DispatchPanel.NewEvent";

        /// <summary>
        /// 解锁新地图 EventName
        /// </summary>
        public const string DispatchPanel_NewEvent_EventName = "DispatchPanel.NewEvent.{0}";
        #endregion

        #region 数据

        /// <summary>
        /// 调度面板
        /// </summary>
        public const string DataPanel = "DispatchPanel";

        #endregion

        
        #region 挑战模式
        /// <summary>
        /// 挑战模式主面板 
        /// </summary>
        public const string ChallengePanel = "Challenge.Panel";   
        
        /// <summary>
        /// Index
        /// </summary>
        public const string ChallengePanel_Obj = "Challenge.Panel.{0}";
        
        /// <summary>
        /// 挑战模式假结局面板
        /// </summary>
        public const string ChallengePanel_Ending = "Challenge.Panel_Ending";   
        
        /// <summary>
        /// Index
        /// </summary>
        public const string ChallengePanel_Ending_Obj = "Challenge.Panel_Ending.{0}";
        #endregion
    }
    
    /// <summary>
    /// 红点辅助方法
    /// </summary>
    public static class RedPointHelper
    {
        /// <summary>
        /// 添加红点提示
        /// </summary>
        /// <param name="redPointManager"></param>
        /// <param name="fullName"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddRedPointPrompt(this RedPointManager redPointManager, string fullName)
        {
            // Adds a Prompt-type red point at a fully formed dot path, such as
            // "Build.Building.12". This call does not check for duplicates.
            redPointManager.AddRedPoint(fullName, TypeRedPoint.Prompt);
        }   
        
        /// <summary>
        /// 添加红点警告
        /// </summary>
        /// <param name="redPointManager"></param>
        /// <param name="fullName"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddRedPointWarning(this RedPointManager redPointManager, string fullName)
        {
            // Adds a Warning-type red point at a ready path. Repeated calls are passed to the
            // manager each time.
            redPointManager.AddRedPoint(fullName, TypeRedPoint.Warning);
        }            
        
        /// <summary>
        /// 添加红点重要
        /// </summary>
        /// <param name="redPointManager"></param>
        /// <param name="fullName"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddRedPointImportant(this RedPointManager redPointManager, string fullName)
        {
            // Adds an Important-type red point at a ready path. It does not check for an existing
            // one.
            redPointManager.AddRedPoint(fullName, TypeRedPoint.Important);
        }   
        
        /// <summary>
        /// 添加红点提示
        /// </summary>       
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddRedPointPrompt(this RedPointManager redPointManager,string format, params object[] parms)
        {
            // Builds the key from one of the RedPointConst patterns. The argument count must cover
            // every placeholder, or string.Format throws FormatException. For example, format
            // "Build.Facility.{0}.{1}" with arguments 3 and 7 gives "Build.Facility.3.7".
            var key = string.Format(format, parms);
            redPointManager.AddRedPoint(key, TypeRedPoint.Prompt);
        }   
        
        /// <summary>
        /// 添加红点警告
        /// </summary>       
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddRedPointWarning(this RedPointManager redPointManager, string format, params object[] parms)
        {
            // Builds the key the same way as the Prompt overload, then adds a Warning-type red
            // point.
            var key = string.Format(format, parms);
            redPointManager.AddRedPoint(key, TypeRedPoint.Warning);
        }            
        
        /// <summary>
        /// 添加红点重要
        /// </summary>        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddRedPointImportant(this RedPointManager redPointManager, string format, params object[] parms)
        {
            // Builds the key the same way, then adds an Important-type red point.
            var key = string.Format(format, parms);
            redPointManager.AddRedPoint(key, TypeRedPoint.Important);
        }
        
        /// <summary>
        /// 添加唯一红点提示
        /// </summary>        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddUnqiueRedPointPrompt(this RedPointManager redPointManager, string format, params object[] parms)
        {
            var key = string.Format(format, parms);
            // Skips the add when a red point of this type already sits on the key, so repeated
            // triggers leave one badge. A red point of a different type on the same key does not
            // block it.
            if (redPointManager.HasRedPoint(key,TypeRedPoint.Prompt.TypeId))
            {
                return;
            }
            redPointManager.AddRedPoint(key, TypeRedPoint.Prompt);
        }   
        
        /// <summary>
        /// 添加唯一红点警告
        /// </summary>        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddUnqiueRedPointWarning(this RedPointManager redPointManager, string format, params object[] parms)
        {
            var key = string.Format(format, parms);
            // Duplicate check is limited to the Warning type on this exact key.
            if (redPointManager.HasRedPoint(key,TypeRedPoint.Warning.TypeId))
            {
                return;
            }
            redPointManager.AddRedPoint(key, TypeRedPoint.Warning);
        }            
        
        /// <summary>
        /// 添加唯一红点重要
        /// </summary>        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddUnqiueRedPointImportant(this RedPointManager redPointManager, string format, params object[] parms)
        {
            var key = string.Format(format, parms);
            // Duplicate check is limited to the Important type on this exact key.
            if (redPointManager.HasRedPoint(key,TypeRedPoint.Important.TypeId))
            {
                return;
            }
            redPointManager.AddRedPoint(key, TypeRedPoint.Important);
        }
        
        /// <summary>
        /// 添加红点
        /// </summary>
        /// <param name="redPointManager"></param>
        /// <param name="redPoint"></param>
        /// <param name="format"></param>
        /// <param name="parms"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddRedPoint(this RedPointManager redPointManager,IRedPoint redPoint, string format, params object[] parms)
        {
            // Overload that takes any IRedPoint kind, such as NumberRedPoint, instead of one of
            // the fixed types.
            var key = string.Format(format, parms);
            redPointManager.AddRedPoint(key, redPoint);
        }
        
        
        /// <summary>
        /// 清理枚举文件夹
        /// </summary>
        /// <param name="redPointManager"></param>
        /// <param name="format"></param>
        /// <param name="parms"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ClearAllRedPoint(this RedPointManager redPointManager, string format, params object[] parms)
        {
            // The formatted path is handed to the manager's ClearAllRedPoint, so a parent path
            // like "Organization.State.5" names the whole group below it, not one leaf.
            var path = string.Format(format, parms);
            redPointManager.ClearAllRedPoint(path);
        }
        
       
        
    }
}
