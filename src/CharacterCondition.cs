/*
 * Defines pluggable character checks: each subclass of CharacterCondition reads one aspect of a
 * CharacterEntity (job, grade, traits, tags, buffs, organization and so on) and writes its verdict
 * into the ConditionResult passed in. Every subclass here assigns IsPassed on each return path, so
 * an earlier IsPassed value in the result never carries through. Reasons are appended to Sb as
 * localized text through I18nMgr only when Sb is not null, and several checks append nothing. The
 * public fields are the configured parameters, some of them marked with selector attributes.
 */
using System.Linq;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using UnityEngine;
using ProjectSchoolNs.TagBuffNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.TimeNs;
using static FrameworkNs.Framework;

public abstract class CharacterCondition
{
    /// <param name="conditionResult">条件检测结果</param>
    public abstract void CheckCondition(CharacterEntity character, ConditionResult conditionResult);
}

public class ProfessionLimit : CharacterCondition
{
    /// <summary>
    /// A flag mask of allowed job types; the check passes only when every bit of the character's
    /// JobType lies inside it.
    /// </summary>
    public CharacterJobType ContainJob;

    [SpecifiedCharacterSelecter]
    public string NPCname;

    public override void CheckCondition(Zennerix.CharacterSystem.CharacterEntity character, ConditionResult conditionResult)
    {
        var profession = character.Job;
        if (profession == null)
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("角色不含有职业"));
            return;
        }
        var jobType = profession.JobType;
        // Example with flags: a mask A|B accepts A, B or A|B, and rejects C or A|C.
        if ((jobType & ContainJob) != jobType)
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("职业不符合要求"));
            return;
        }

        // The named-character check runs only when ContainJob is exactly npc and NPCname is set;
        // it compares the looked-up character record with this character's CharacterInfo by
        // reference.
        if (ContainJob == CharacterJobType.npc && !string.IsNullOrEmpty(NPCname))
        {
            if (ReferenceEquals(Module<CharacterModule>.Instance.SpecifiedCharacterSubModule.GetCharacter(NPCname), character.CharacterInfo))
            {
                conditionResult.IsPassed = true;
            }
            else
            {
                conditionResult.IsPassed = false;
                conditionResult.Sb?.AppendLine(I18nMgr.GetText("不是指定角色"));
            }
            return;
        }
        conditionResult.IsPassed = true;
    }
}

public class NeedGrade : CharacterCondition
{
    public GradeCondition condition;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        Student student = character.CharacterInfo.Job as Student;
        if (student == null)
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("角色不是学生"));
            return;
        }

        // Maps Level to a single flag bit shifted one place up: Level 0 tests bit 1 (value 2) and
        // Level 2 tests bit 3 (value 8); the check passes only if that bit is set in condition.
        var grade = (GradeCondition)(1 << (student.Level + 1));
        if ((condition & grade) != grade)
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("年级不符合要求"));
            return;
        }

        conditionResult.IsPassed = true;
    }
}

public class AssignJob : CharacterCondition
{
    public JobNumber type;
    public bool NeedNoJob;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        JobSlot jobSlot = null;
        // Dorm reads SubOrganization; a character without a Job, or a type outside these three,
        // ends with a null slot and counts as unassigned.
        switch (type)
        {
            case JobNumber.Main:
                jobSlot = character.CharacterInfo.Job?.MainOrganization;
                break;
            case JobNumber.Club:
                jobSlot = character.CharacterInfo.Job?.ClubOrganization;
                break;
            case JobNumber.Dorm:
                jobSlot = character.CharacterInfo.Job?.SubOrganization;
                break;
        }
        bool result = jobSlot != null;
        // NeedNoJob flips the requirement: true demands an empty slot, false demands a filled one.
        if (NeedNoJob)
        {
            if (result)
            {
                conditionResult.IsPassed = false;
                conditionResult.Sb?.AppendLine(I18nMgr.GetText("这名角色已分配工作"));
                return;
            }
        }
        else
        {
            if (!result)
            {
                conditionResult.IsPassed = false;
                conditionResult.Sb?.AppendLine(I18nMgr.GetText("这名角色没有分配工作"));
                return;
            }
        }

        conditionResult.IsPassed = true;
    }
}

public class IsIdle : CharacterCondition
{
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // Only the first behaviour in the group is inspected; an empty group, or a first entry
        // with Priority below 20, counts as idle, so a priority of exactly 20 is busy.
        if (character.characterBehaviourGroup.Count == 0 || character.characterBehaviourGroup[0].Priority < 20)
        {
            conditionResult.IsPassed = true;
            return;
        }

        conditionResult.IsPassed = false;
        conditionResult.Sb?.AppendLine(I18nMgr.GetText("这名角色不空闲"));
    }
}

public class ByCommutingType : CharacterCondition
{
    public CommutingType type;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // Text is appended on success as well as on failure.
        if (character.CharacterInfo.CommutingType == type)
        {
            conditionResult.IsPassed = true;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("出行方式符合要求"));
        }
        else
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("出行方式不符合要求"));
        }
    }
}

public class HaveClass : CharacterCondition
{
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // Non-students, and students with no OwnerClass, fail, and no text is added either way.
        Student student = character.Job as Student;
        if (student != null)
        {
            if (student.OwnerClass != null)
            {
                conditionResult.IsPassed = true;
                return;
            }
        }

        conditionResult.IsPassed = false;
    }
}

public class EasyToBully : CharacterCondition
{
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // A Nature.x of exactly 0 counts as soft and passes.
        if (character.CharacterInfo.Nature.x <= 0)
        {
            conditionResult.IsPassed = true;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("角色比较软弱"));
        }
        else
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("角色比较强势"));
        }
    }
}

public class NatureCondition : CharacterCondition
{
    public enum NatureType
    {
        性格,
        善恶
    }

    public NatureType natureType;
    public ValueConditionType condition;
    public float value;

    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // 性格 reads Nature.x and 善恶 reads Nature.y.
        float curNature = 0;
        switch (natureType)
        {
            case NatureType.性格:
                curNature = character.CharacterInfo.Nature.x;
                break;
            case NatureType.善恶:
                curNature = character.CharacterInfo.Nature.y;
                break;
        }

        switch (condition)
        {
            case ValueConditionType.greaterThan:
                conditionResult.IsPassed = curNature > value;
                break;
            case ValueConditionType.lesserThan:
                conditionResult.IsPassed = curNature < value;
                break;
            case ValueConditionType.equals:
                // Mathf.Epsilon is the smallest positive float, so equals effectively needs an
                // exact match; an unrecognised condition value fails.
                conditionResult.IsPassed = Mathf.Abs(curNature - value) < Mathf.Epsilon;
                break;
            default:
                conditionResult.IsPassed = false;
                break;
        }
    }
}

public class SexLimit : CharacterCondition
{
    public Sex sex;
    public override void CheckCondition(CharacterEntity dragCharacter, ConditionResult conditionResult)
    {
        if (dragCharacter.CharacterInfo.Sex == sex)
        {
            conditionResult.IsPassed = true;
            return;
        }

        conditionResult.IsPassed = false;
        conditionResult.Sb?.AppendLine(I18nMgr.GetText("性别不符"));
    }
}

public class PoorGradesStudent : CharacterCondition
{
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // Always fails, and adds no text.
        conditionResult.IsPassed = false;
    }
}

public class CheckSatisfaction : CharacterCondition
{
    public float CompareValue;
    public Comparision comparision;

    public enum Comparision
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
    }

    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        var satify = character.CharacterInfo.Satisfaction;
        var result = false;
        switch (comparision)
        {
            case Comparision.Equal:
                // All comparisons are direct float comparisons, so Equal and NotEqual depend on
                // exact values; an unlisted comparision leaves result false, so the check fails.
                result = satify == CompareValue;
                break;
            case Comparision.NotEqual:
                result = satify != CompareValue;
                break;
            case Comparision.Greater:
                result = satify > CompareValue;
                break;
            case Comparision.GreaterOrEqual:
                result = satify >= CompareValue;
                break;
            case Comparision.Less:
                result = satify < CompareValue;
                break;
            case Comparision.LessOrEqual:
                result = satify <= CompareValue;
                break;
        }

        if (result)
        {
            conditionResult.IsPassed = true;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("角色满意度满足条件"));
        }
        else
        {
            conditionResult.IsPassed = false;
            conditionResult.Sb?.AppendLine(I18nMgr.GetText("角色满意度不满足条件"));
        }
    }
}

public class NeedCertificate : CharacterCondition
{
    [CertificateSelector]
    public System.Collections.Generic.List<long> needCertificate;

    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        Staff character1 = character.CharacterInfo.Job as Staff;
        // Only Staff jobs are checked for certificates; any other job fails without text, while a
        // null or empty requirement list passes any staff member.
        if (character1 == null)
        {
            conditionResult.IsPassed = false;
            return;
        }

        if (needCertificate == null || needCertificate.Count <= 0)
        {
            conditionResult.IsPassed = true;
            return;
        }

        bool result = true;

        // Example: needing A, B and C while lacking B and C writes the header once, then B's name,
        // then C's name, and fails; a name falls back to the raw id when the certificate data
        // lookup misses.
        foreach (long certificateId in needCertificate)
        {
            if (!character1.HasCertificateFunction(certificateId))
            {
                if (result)
                {
                    result = false;
                    // With no text sink there is nothing to list, so the first missing certificate
                    // decides the failure and the loop stops early.
                    if (conditionResult.Sb == null)
                        break;
                    conditionResult.Sb?.AppendLine(I18nMgr.GetText("缺少职位所需证书："));
                }

                if (Module<CultivationModule>.Instance.TryGetCertificateData(certificateId, out var cert))
                {
                    conditionResult.Sb?.AppendLine(cert.GetCertificateName());
                }
                else
                {
                    conditionResult.Sb?.AppendLine(certificateId.ToString());
                }
            }
        }

        conditionResult.IsPassed = result;
    }
}

public class ClubMemberCondition : CharacterCondition
{
    public ClubConfig club; //可以为空

    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        Student student = character.CharacterInfo.Job as Student;
        if (student == null)
        {
            conditionResult.IsPassed = false;
            return;
        }

        // A set club (Unity's bool test, so an unassigned or destroyed asset counts as unset)
        // requires membership of that ClubConfig through ClubWidget; with no club set, the check
        // requires ClubOrganization to be null.
        if (club)
        {
            if (student.ClubWidget == null)
            {
                conditionResult.IsPassed = false;
                return;
            }
            conditionResult.IsPassed = student.ClubWidget.Club.ClubConfig == club;
        }
        else
        {
            conditionResult.IsPassed = student.ClubOrganization == null;
        }
    }
}

public class AttendanceCondition : CharacterCondition
{
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        conditionResult.IsPassed = character.IsAttendance;
    }
}
public class CustomPropertyCondition : CharacterCondition
{
    public CharacterCustomPropertyType CustomProperty;

    public ValueConditionType condition;
    public float value;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // A missing property, a null one or an unlisted condition all fail; equals compares floats
        // exactly.
        if (!character.TryGetCharacterCustomProperty(CustomProperty, out CharacterCustomProperty_Float customProperty))
        {
            conditionResult.IsPassed = false;
            return;
        }
        if (customProperty != null)
        {
            switch (condition)
            {
                case ValueConditionType.greaterThan:
                    conditionResult.IsPassed = customProperty.Value > value;
                    return;
                case ValueConditionType.lesserThan:
                    conditionResult.IsPassed = customProperty.Value < value;
                    return;
                case ValueConditionType.equals:
                    conditionResult.IsPassed = customProperty.Value == value;
                    return;
            }
        }
        conditionResult.IsPassed = false;
    }
}

public class CharacterTagCondition : CharacterCondition
{
    public TagSelecter tag;
    public bool have = true;

    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // have = true requires the tag id in Tags; have = false requires its absence.
        conditionResult.IsPassed = character.CharacterInfo.Tags.ContainsKey(tag.tagID) == have;
    }
}

public class CharacterFamilyCircumstancesType : CharacterCondition
{
    public FamilyCircumstancesType type;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        conditionResult.IsPassed = character.CharacterInfo.FamilyCircumstancesType == type;
    }
}

public class CharacterSatisfactionModifierCondition : CharacterCondition
{
    public SatisfactionModifyerSelecter modifier;

    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // Passes when the modifier's Id is a key in satisfactionModifyer, whatever value it maps
        // to.
        conditionResult.IsPassed = character.CharacterInfo.satisfactionModifyer.ContainsKey(modifier.Id);
    }
}
[System.Serializable]
public class CharacterBuffCondition : CharacterCondition
{
    [BuffSelecter]
    public long buffID;

    public bool invert;

    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        var have = character.CharacterInfo.Buffs.Any((b) => b.BuffId == buffID);
        // invert turns the check into "does not have this buff".
        conditionResult.IsPassed = invert ? !have : have;
    }
}
[System.Serializable]
public class CharacterStatueCondition : CharacterCondition
{
    public BasePropertyType type;
    public float max;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // The enum value is used as the index into statueBuff, and the check passes only strictly
        // below max.
        conditionResult.IsPassed = character.CharacterInfo.statueBuff[(int)type] < max;
    }
}
[System.Serializable]
public class MainOrganizationCondition : CharacterCondition
{
    [OrganizationSelector]
    public long orgID;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        var job = character.CharacterInfo.Job?.MainJobSlot;
        // A missing Job or main slot gives a null template id, which never equals orgID, so the
        // check fails.
        conditionResult.IsPassed = job?.Organization.TemplateId == orgID;
        if (conditionResult.IsPassed && job != null && job.needAbility && job.abilityType == StaffAbilityType.SecurityAbility)
        {
            var failChance = job.GetFailChance();
            //保安失职，缺勤当班，值班的时候会随机会有一个时间段缺勤
            var failcon = Module<TimeModule>.Instance.totalTime % 180f / 180f < failChance;
            if (failcon)
            {
                conditionResult.IsPassed = false;
            }
        }
    }
}

[System.Serializable]
public class HasRelationCondition : CharacterCondition
{
    public RelationRank rank;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
        // A null RelationshipLink fails; otherwise any link at the given rank passes.
        conditionResult.IsPassed = character.CharacterInfo.RelationshipLink?.Any(r => r.GetRank() == rank) ?? false;
    }
}


public class TeacherCategoryCondition : CharacterCondition
{
    public ProjectSchoolNs.CourseNs.CategoryType category;
    public override void CheckCondition(CharacterEntity character, ConditionResult conditionResult)
    {
       // Non-teachers fail; teachers pass when their CategoryType matches.
       if(!(character.CharacterInfo.Job is Teacher t))
        {
            conditionResult.IsPassed = false;
            return;
        }
       conditionResult.IsPassed = t.CategoryType == category;
    }
}
