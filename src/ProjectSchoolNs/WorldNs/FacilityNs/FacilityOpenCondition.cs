/*
 * Lists the facility open condition types in numbered blocks. None is 0. Environment checks take
 * 10 to 15 and facility contents take 16 to 24. The fire check is 100, event state checks take 150
 * to 152 and 200, and organization state checks take 250 and 251. Every value is written out, so
 * moving an entry does not change its number. The file also declares a contract that returns a
 * condition's target range as a Vector2Int.
 */
using Zennerix;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ListViewNs;
using TriLibCore.Extensions;
using UnityEngine;
using UnityEngine.Assertions;

namespace ProjectSchoolNs.WorldNs.FacilityNs
{
    public enum FacilityOpenConditionType
    {
        None = 0,
        
        
        #region 环境判定

        BeautifulNeeded = 10,
        BrightnessNeeded = 11,
        CleanessNeeded = 12,
        ConnectedNeeded = 13,
        TooHot = 14,
        TooCold = 15,

        #endregion
        
        #region 设施包含

        FurnitureNeeded = 16,
        SpecificFurnitureNeeded = 17,
        SlotNeeded = 18,
        MinAreaNeeded = 19,
        JobSlotStaffNeeded = 20,
        SeatNeeded = 21,
        FacilityConnectedNeeded = 22,
        SchoolBoundary = 23,
        JobSlotAbilityNeeded = 24,

        #endregion
        
        NotFireNeeded = 100,
        
        
        #region 事件状态判定
        ClassCourseBrakeNeeded = 150,//课堂课程异常
        ClassLessonPlanErrorNeeded = 151,
        EstimateCourseCompletedNeeded = 152, // 课堂剩余课程计算-是否无剩余课程
        
        ClubActivityNeeded = 200,

        #endregion


        #region 组织状态判定

        OrganizationStressCrashesNeeded = 250, // 组织社交冲突判定-是否无冲突
        OrganizationStressHeighNeeded = 251, // 组织社交压力判定-社交压力是否高于某个值
        
        #endregion
    };

    public interface IConditionTargetValueRange
    {
        Vector2Int GetRange();
    }
}
