/*
 * Sort keys for tables of character entities. An abstract base adapts one protected Compare hook
 * to ITableBoxDataComparer and to generic IComparer of CharacterEntity and of object. Each
 * subclass reads one value from two entities, such as an ability, a property, a salary, a tag
 * balance or an exam result, and compares them. Most subclasses call valueY.CompareTo(valueX), so
 * under an ascending sort the larger value comes first; the two Major comparers compare x to y
 * instead. The base negates every result when Reverse is set. A table passes itself in through
 * SetTableBox, and the certificate and ability-requirement comparers read their targets from it.
 */
using System;
using System.Linq;
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using ProjectSchoolNs.UINs.TableBoxNs;
using UnityEngine;

namespace Zennerix.CharacterSystem
{
    /// <summary>
    /// Serializable with public fields, so Reverse and each subclass's chosen key, such as type or
    /// total, can be stored with whatever object holds the comparer.
    /// </summary>
    [System.Serializable]
    public abstract class CharacterCompare : ITableBoxDataComparer<CharacterEntity>, System.Collections.Generic.IComparer<CharacterEntity>, System.Collections.Generic.IComparer<object>
    {
        /// <summary>
        /// When true, both Compare entry points negate the subclass result and so flip the order;
        /// ties stay 0.
        /// </summary>
        public bool Reverse = false;
        /// <summary>
        /// Stored by SetTableBox and passed to every subclass Compare call; stays null until
        /// SetTableBox runs.
        /// </summary>
        private IComparableTableBox tableBox = default;

        /// <summary>
        /// Subclasses return negative to place x first, positive to place y first and zero for a
        /// tie. tableBox may be null when no table was set or when the set table is not an
        /// ITableBox of CharacterEntity.
        /// </summary>
        protected abstract int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y);

        void ITableBoxDataComparer.SetTableBox(IComparableTableBox tableBox)
        {
            // Must run before sorting for the comparers that read the table; without it they
            // receive null and report every pair as equal.
            this.tableBox = tableBox;
        }

        int System.Collections.Generic.IComparer<CharacterEntity>.Compare(CharacterEntity x, CharacterEntity y)
        {
            // Equal arguments give 0 without calling the subclass, so an entity is never read
            // against itself.
            if (x == y)
            {
                return 0;
            }

            // The as cast yields null rather than throwing when the stored box holds another
            // element type.
            int result = Compare(tableBox as ITableBox<CharacterEntity>, x, y);
            if (Reverse)
            {
                return -result;
            }

            return result;
        }

        /// <summary>
        /// Same flow as the typed overload, for callers that sort plain objects.
        /// </summary>
        int System.Collections.Generic.IComparer<object>.Compare(object x, object y)
        {
            if (x == y)
            {
                return 0;
            }

            // A non-character x returns -1, so it is placed before y; a null x with a non-null y
            // lands here too, because the is pattern fails on null.
            if (!(x is CharacterEntity characterEntity1))
            {
                return -1;
            }

            // Reached only when x is a character; a null or non-character y also gives -1, so x is
            // placed first.
            if (!(y is CharacterEntity characterEntity2))
            {
                return -1;
            }

            int result = Compare(tableBox as ITableBox<CharacterEntity>, characterEntity1, characterEntity2);
            if (Reverse)
            {
                return -result;
            }

            return result;
        }
    }

    /// <summary>
    /// Ranks staff by the single ability chosen in type, highest first.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_TeacherProperty : CharacterCompare
    {
        public StaffAbilityType type;

        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // Any exception while reading the job or the ability, for example when Job is null, is
            // logged and the pair gets -1.
            try
            {
                var professionX = x.CharacterInfo.Job;
                var professionY = y.CharacterInfo.Job;


                var valueX = professionX.GetAbilityValueFromType(type);
                var valueY = professionY.GetAbilityValueFromType(type);
                // Operands are reversed: with valueX 30 and valueY 45 the result is 1, so y sorts
                // ahead of x.
                return valueY.CompareTo(valueX);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }
    }

    /// <summary>
    /// Ranks staff by each one's own default ability, so two rows may be compared on different
    /// abilities.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_StaffDefaultAbilitty : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                // The as cast gives null for a non-Staff job; the next access then throws into the
                // catch below, which logs and returns -1.
                var professionX = x.CharacterInfo.Job as Staff;
                var professionY = y.CharacterInfo.Job as Staff;


                var valueX = professionX.GetAbilityValueFromType(professionX.defaultAbilityType);
                var valueY = professionY.GetAbilityValueFromType(professionY.defaultAbilityType);
                return valueY.CompareTo(valueX);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }
    }

    /// <summary>
    /// Ranks by the base property chosen in type, highest first; there is no try block, so any
    /// exception reaches the sort caller.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_BaseProperty : CharacterCompare
    {
        public BasePropertyType type;

        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var valueX = x.CharacterInfo.baseProperty.GetValueFromType(type);
            return y.CharacterInfo.baseProperty.GetValueFromType(type).CompareTo(valueX);
        }
    }
    
    [System.Serializable]
    public class CharacterCompare_SecondProperty : CharacterCompare
    {
        public CategoryType type;

        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var valueX = 0f;
            var valueY = 0f;

            // Any job other than Student leaves the value at 0, so a student with a negative value
            // sorts below every non-student.
            if (x.Job is Student sx)
            {
                valueX = sx.SecondProperty.GetValueFromType(type);
            }

            if (y.Job is Student sy)
            {
                valueY = sy.SecondProperty.GetValueFromType(type);
            }
            
            return valueY.CompareTo(valueX);
        }
    }

    [System.Serializable]
    public class CharacterCompare_Satisfaction : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var valueX = x.CharacterInfo.Satisfaction;
            return y.CharacterInfo.Satisfaction.CompareTo(valueX);
        }
    }

    /// <summary>
    /// Ranks by work stress, highest first.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_Stress : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var valueX = 0f;
            var valueY = 0f;

            // A character without a WorkStress custom property is treated as having 0 stress.
            if (x.TryGetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress, out var sx))
            {
                valueX = sx.Value;
            }
    
            if (y.TryGetCharacterCustomProperty<WorkStress>(CharacterCustomPropertyType.WorkStress, out var sy))
            {
                valueY = sy.Value;
            }
            
            return valueY.CompareTo(valueX);
        }
    }

    /// <summary>
    /// Ranks by salary, highest first; anyone whose job is not Staff counts as 0.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_Salary : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var valueX = 0f;
            var valueY = 0f;

            if (x.Job is Staff sx)
            {
                valueX = sx.Salary;
            }

            if (y.Job is Staff sy)
            {
                valueY = sy.Salary;
            }
            
            return valueY.CompareTo(valueX);
        }
    }

    /// <summary>
    /// Ranks by discipline value, highest first; a character without a DisciplineProperty counts as
    /// 0.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_Discipline : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var valueX = 0f;
            var valueY = 0f;

            if (x.TryGetCharacterCustomProperty<DisciplineProperty>(CharacterCustomPropertyType.DisciplineProperty, out var sx))
            {
                valueX = sx.Value;
            }
    
            if (y.TryGetCharacterCustomProperty<DisciplineProperty>(CharacterCustomPropertyType.DisciplineProperty, out var sy))
            {
                valueY = sy.Value;
            }
            
            return valueY.CompareTo(valueX);
        }
    }

    /// <summary>
    /// Ranks by tag balance: each positive tag adds 1, each negative tag subtracts 1 and mixed tags
    /// add nothing; the highest balance comes first.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_Tag : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            int weightX = 0;
            int weightY = 0;
            
            // Example: tags positive, positive, negative give weightX 1; a character with one
            // negative tag gets -1 and sorts after it.
            foreach (var (_, tag) in x.CharacterInfo.Tags)
            {
                switch (tag.Tag.tagType)
                {
                    case ProjectSchoolNs.TagBuffNs.Tag.TagType.Positive:
                        weightX += 1;
                        break;
                    case ProjectSchoolNs.TagBuffNs.Tag.TagType.Negative:
                        weightX -= 1;
                        break;
                    case ProjectSchoolNs.TagBuffNs.Tag.TagType.Mixed:
                        break;
                }
            }
            
            foreach (var (_, tag) in y.CharacterInfo.Tags)
            {
                switch (tag.Tag.tagType)
                {
                    case ProjectSchoolNs.TagBuffNs.Tag.TagType.Positive:
                        weightY += 1;
                        break;
                    case ProjectSchoolNs.TagBuffNs.Tag.TagType.Negative:
                        weightY -= 1;
                        break;
                    case ProjectSchoolNs.TagBuffNs.Tag.TagType.Mixed:
                        break;
                }
            }

            return weightY.CompareTo(weightX);
        }
    }
    
    /// <summary>
    /// Ranks students by exam score, either the total or the single category in type, highest
    /// first.
    /// </summary>
    [System.Serializable]
    public class CharacterCompare_ExamScore : CharacterCompare
    {
        /// <summary>
        /// When true the total is used and type is not read.
        /// </summary>
        public bool total;
        public CategoryType type;

        public CharacterCompare_ExamScore()
        {
        }

        /// <summary>
        /// Sets only the category; total keeps its default of false.
        /// </summary>
        public CharacterCompare_ExamScore(CategoryType type)
        {
            this.type = type;
        }

        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                // Non-student jobs become null here, so reading ExaminationResult throws and the
                // catch logs and returns -1.
                var teacherX = x.CharacterInfo.Job as Student;
                var teacherY = y.CharacterInfo.Job as Student;
                float valueX = 0;
                float valueY = 0;
                if (total)
                {
                    valueX = teacherX.ExaminationResult.CategoryValue.Total;
                    valueY = teacherY.ExaminationResult.CategoryValue.Total;
                }
                else
                {
                    valueX = teacherX.ExaminationResult.CategoryValue.Get(type);
                    valueY = teacherY.ExaminationResult.CategoryValue.Get(type);
                }

                return valueY.CompareTo(valueX);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }
    }

    /// 对比 是否通过考试
    [System.Serializable]
    public class CharacterCompare_ExamPass : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                var teacherX = x.CharacterInfo.Job as Student;
                var teacherY = y.CharacterInfo.Job as Student;

                float valueX = 0;
                float valueY = 0;

                // Passing maps to 1 and failing to 0, so passed students come first and two
                // students with the same outcome tie.
                valueX = teacherX.ExaminationResult.IsPass ? 1 : 0;
                valueY = teacherY.ExaminationResult.IsPass ? 1 : 0;

                return valueY.CompareTo(valueX);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }
    }

    /// 对比下一次专精
    [System.Serializable]
    public class CharacterCompare_Major : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                var teacherX = x.CharacterInfo.Job as Student;
                var teacherY = y.CharacterInfo.Job as Student;

                float valueX = 0;
                float valueY = 0;

                valueX = teacherX.TargetMajor.difficulty;
                valueY = teacherY.TargetMajor.difficulty;

                // Unlike most comparers here, x is compared to y, so lower difficulty comes first;
                // equal difficulty falls back to the major id, so distinct majors with the same
                // difficulty still get a fixed order.
                var i = valueX.CompareTo(valueY);
                if (i == 0)
                {
                    i = teacherX.TargetMajor.id.CompareTo(teacherY.TargetMajor.id);
                }
                return i;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }
    }

    /// 对比上一次专精
    [System.Serializable]
    public class CharacterCompare_LastMajor : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            try
            {
                var teacherX = x.CharacterInfo.Job as Student;
                var teacherY = y.CharacterInfo.Job as Student;

                float valueX = 0;
                float valueY = 0;
                int valueXId = 0, valueYId = 0;

                // A student without a last major ranks as difficulty 0 and id 0, so all such
                // students tie with one another.
                if (teacherX.LastTargetMajor == null)
                {
                    valueX = 0;
                    valueXId = 0;
                }
                else
                {
                    valueX = teacherX.LastTargetMajor.difficulty;
                    valueXId = teacherX.LastTargetMajor.id;
                }

                if (teacherY.LastTargetMajor == null)
                {
                    valueY = 0;
                    valueYId = 0;
                }
                else
                {
                    valueY = teacherY.LastTargetMajor.difficulty;
                    valueYId = teacherY.LastTargetMajor.id;
                }

                var i = valueX.CompareTo(valueY);
                if (i == 0)
                {
                    i = valueXId.CompareTo(valueYId);
                }
                return i;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return -1;
            }
        }
    }

    /// 对比学生表扬次数
    [System.Serializable]
    public class CharacterCompare_StudentPrasie : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // The as cast gives null for a non-student, and with no try block the resulting
            // exception reaches the sort caller; otherwise the most praised student comes first.
            var valueX = (x.Job as ProjectSchoolNs.CharacterNs.Student).praiseCount;
            return (y.Job as ProjectSchoolNs.CharacterNs.Student).praiseCount.CompareTo(valueX);
        }
    }

    /// 对比学生惩罚次数
    [System.Serializable]
    public class CharacterCompare_StudentPunish : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // Same shape as the praise comparer: the most punished student comes first, and a
            // non-student throws to the caller.
            var valueX = (x.Job as ProjectSchoolNs.CharacterNs.Student).punishCount;
            return (y.Job as ProjectSchoolNs.CharacterNs.Student).punishCount.CompareTo(valueX);
        }
    }

    /// 班级管理
    [System.Serializable]
    public class CharacterCompare_Management : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // Higher management difficulty comes first.
            var valueX = x.CharacterInfo.ManagementDifficulty.Value;
            return y.CharacterInfo.ManagementDifficulty.Value.CompareTo(valueX);
        }
    }
    
    /// 是否满足需求证书

    [System.Serializable]
    public class CharacterCompare_MeetCertificate : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // Needs the table set through SetTableBox; without a CharacterTableBox every pair ties
            // at 0.
            var characterTable = tableBox as CharacterTableBox;
            if (characterTable == null)
            {
                return 0;
            }
            var valueX = 0;
            var valueY = 0;

            if (x != null)
            {
                if (x.Job is Staff sx)
                {
                    // Staff meeting the table's certificate list score 1 and others 0, so
                    // qualified staff come first; null entities and non-staff also score 0.
                    valueX = sx.HasCertificateFunctions(characterTable.Certificates) ? 1 : 0;
                }
            }

            if (y != null)
            {
                if (y.Job is Staff sy)
                {
                    valueY = sy.HasCertificateFunctions(characterTable.Certificates) ? 1 : 0;
                }
            }
	
            return valueY.CompareTo(valueX);
        }
    }
    
    ///  是否满足需求能力

    [System.Serializable]
    public class CharacterCompare_MeetAbility : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var characterTable = tableBox as CharacterTableBox;
            if (characterTable == null)
            {
                return 0;
            }

            // When the table names no ability type, every pair ties.
            if (!characterTable.TryGetAbilityType(out var type))
            {
                return 0;
            }

            int GetScore(Staff staff)
            {
                var value = staff.GetAbilityValueFromType(type);
                // Meeting the requirement adds 1000 on top of the truncated value: with a
                // requirement of 50, an ability of 62.7 scores 1062 and one of 48.9 scores 48.
                // Qualified staff therefore lead, and each group is ordered by ability as long as
                // values stay under 1000.
                return (value >= characterTable.abilityRequirement ? 1000 : 0) + (int)value;
            }

            var valueX = 0;
            var valueY = 0;

            if (x != null)
            {
                if (x.Job is Staff sx)
                {
                    valueX = GetScore(sx);
                }
            }

            if (y != null)
            {
                if (y.Job is Staff sy)
                {
                    valueY = GetScore(sy);
                }
            }

            return valueY.CompareTo(valueX);
        }
    }
    
    /// 工作状态排序

    [System.Serializable]
    public class CharacterCompare_WorkState : CharacterCompare
    {
        /// <summary>
        /// Selects which job slot's name becomes the sort key.
        /// </summary>
        public JobNumber JobNumber;

        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // The key is the hash code of the slot's name, or 0 when the slot or its name is null.
            // Rows with the same slot name group together, and the order between different names
            // follows their hash values, not the names.
            var xValue = x.Job.GetJobSlot(JobNumber)?.GetJobSlotName()?.GetHashCode() ?? 0;
            var yValue = y.Job.GetJobSlot(JobNumber)?.GetJobSlotName()?.GetHashCode() ?? 0;
            
            // Abs folds negative hashes onto positive ones before the larger-first comparison.
            xValue = Mathf.Abs(xValue);
            yValue = Mathf.Abs(yValue);
            
            return yValue.CompareTo(xValue);
        }
    }
    
    /// 教师类型排序

    [System.Serializable]
    public class CharacterCompare_StaffJobType : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var f = 0;
            var s = 0;
            if (x != null)
            {
                // The is test repeats the parameter's declared type, so it passes for every
                // non-null x.
                if (x is CharacterEntity zennerix)
                {
                    if (zennerix.Job is Staff sx)
                    {
                        f = GetValue(sx);
                    }
                }
            }

            if (y != null)
            {
                if (y is CharacterEntity zennerix)
                {
                    if (zennerix.Job is Staff sy)
                    {
                        s = GetValue(sy);
                    }
                }
            }

            return s.CompareTo(f);
        }

        /// <summary>
        /// Teachers map to their category number minus 100 and other staff to their type number;
        /// for example, a teacher whose category converts to 3 gets -97. Any other Staff subtype
        /// gets 0, and larger values sort first.
        /// </summary>
        private int GetValue(Staff staff)
        {
            if (staff is Teacher teacher)
            {
                return (int)teacher.CategoryType - 100;
            }
            else if (staff is OtherStaff otherStaff)
            {
                return (int)otherStaff.otherStaffType;
            }

            return 0;
        }
    }
    
    /// 证书数量排序

    [System.Serializable]
    public class CharacterCompare_CertificateCount : CharacterCompare
    {
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            var f = 0;
            var s = 0;
            if (x != null)
            {
                if (x.Job is Staff characterStaff)
                {
                    // Counts only certificates whose state is Unlock, so staff with more unlocked
                    // certificates come first; non-staff count as 0.
                    f = characterStaff.Certificates.Count(t => t.Value.State == ProjectSchoolNs.CertificateNs.CertificateState.Unlock);
                }
            }

            if (y != null)
            {
                if (y is CharacterEntity zennerix)
                {
                    if (zennerix.Job is Staff characterStaff)
                    {
                        s = characterStaff.Certificates.Count(t => t.Value.State == ProjectSchoolNs.CertificateNs.CertificateState.Unlock);
                    }
                }
            }
            
            return s.CompareTo(f);
        }
    }
    
    /// 社团属性对比

    [System.Serializable]
    [Obsolete("use CharacterCompare_InternalExtendedProperty")]
    public class CharacterCompare_OtherProperty : CharacterCompare
    {
        public ProjectSchoolNs.CharacterNs.PropertyNs.InternalExtendedPropertyType type;
        
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // Compares only when a club is selected in ClubModule, or when none is selected but
            // the viewclub static is set; otherwise every pair ties at 0.
            var club = Module<ClubModule>.Instance.GetCurrentSelected();
            if (club==null && CharacterClubAbilityCard_DynPPT.viewclub != null)
            {
                club = CharacterClubAbilityCard_DynPPT.viewclub;
            }
            if (club==null)
            {
                return 0;
            }
            
            var valueX = x.CharacterInfo.ExtendedProperty[type];
            return y.CharacterInfo.ExtendedProperty[type].CompareTo(valueX);
        }
    }
    
    /// 社团属性对比

    [System.Serializable]
    public class CharacterCompare_InternalExtendedProperty : CharacterCompare
    {
        public ProjectSchoolNs.CharacterNs.PropertyNs.InternalExtendedPropertyType Type;
        
        protected override int Compare(ITableBox<CharacterEntity> tableBox, CharacterEntity x, CharacterEntity y)
        {
            // Same club gate as the obsolete comparer: with no selected or viewed club, every pair
            // ties.
            var club = Module<ClubModule>.Instance.GetCurrentSelected();
            if (club==null && CharacterClubAbilityCard_DynPPT.viewclub != null)
            {
                club = CharacterClubAbilityCard_DynPPT.viewclub;
            }
            if (club==null)
            {
                return 0;
            }
            
            // Reads ExtendedProperty by Type, and the higher value comes first.
            var valueX = x.CharacterInfo.ExtendedProperty[Type];
            return y.CharacterInfo.ExtendedProperty[Type].CompareTo(valueX);
        }
    }
}
