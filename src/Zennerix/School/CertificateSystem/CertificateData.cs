/*
 * Defines certificate data as xNode assets. A CertificateGraph holds an id, a category, a
 * natureCovers vector and the root CertificateData node. Each node links to a parent and a child
 * node and carries localized texts, salary and level values, supported subjects and abilities,
 * capacity and speed. Both OnAcknowledge overloads apply the node's SubjectCertificateAblity bonus
 * only when the given subject is in supportSubjectTypes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using XNode;
using LitJson;
using ProjectSchoolNs.CourseNs;
using FrameworkNs;
using System.Linq;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CertificateNs;
namespace Zennerix.School.CertificateSystem
{
    [Serializable]
    [CreateAssetMenu(fileName = "CertificateGraph", menuName = "DataTable/Character/Certificate/CertificateGraph")]
    public class CertificateGraph : NodeGraph
    {
        [UniqueId] public long Id;
        public CategoryType type;
        public Vector2 natureCovers;
        public CertificateData RootNode;
    }


    [XNode.Node.NodeWidth(300)]
    public class CertificateData : Node
    {
        [UniqueId] public long Id;
        public CertificateBigType type;

        public CertificateData Parent;
        public CertificateData Child;

        public Sprite Icon;
        public I18nText CertificateNameI18n;
        public I18nText CertificateDescribeI18n;

        [Tooltip("取得这个证书以后，教师的薪水涨幅")] public int salaryAddition;

        [Tooltip("证书等级")] public int certificateLevel;

        [Tooltip("证书效果_教学加成")]
        public float SubjectCertificateAblity;
        [Tooltip("证书效果_能力加成")]
        public float TeacherAbilityCertificateAblity;
        
        public List<SubjectType> supportSubjectTypes; //支持的课程种类
        public List<StaffAbilityType> teacherAbilityType; //支持的能力种类
        
        public CertificateType certificateType;

        public int Capacity; //容量，可以容纳多少个学生

        public float Speed; //学习速度

        public CertificateSourceConfig[] SourceConfigs;

        [PostI18nText]
        public string GetCertificateName()
        {
            return CertificateNameI18n.GetText();
        }

        [PostI18nText]
        public string GetCertificateDescribe()
        {
            return CertificateDescribeI18n.GetText();
        }

        //获得证书效果(课程加成）
        public void OnAcknowledge(ValueModifier input, SubjectType subjectType)
        {
            if (supportSubjectTypes.Contains(subjectType))
            {
                // The bonus is appended as an addition term, and when the append returns a term,
                // the certificate's name is recorded in that term's history.
                input.AppendAdditionTerm(SubjectCertificateAblity)?.AddHistory(GetCertificateName());
            }
        }

        //获得证书效果(课程能力加成）

        public void OnAcknowledge(ref float teacherAbility, SubjectType subjectType)
        {
            // Example: with SubjectCertificateAblity 5 and a supported subject, a teacherAbility
            // of 60 becomes 65; an unsupported subject leaves it at 60.
            if (supportSubjectTypes.Contains(subjectType))
            {
                teacherAbility += SubjectCertificateAblity;
            }
        }
    }
}
