/*
 * Certificate tooltip panel that fills in the name, small icon, description and a list of effect
 * rows from certificate data. The one-argument SetData shows a generic view with the obtain
 * details hidden. The staff overload adds the obtain date, the source and a lock or completed mark
 * taken from that staff's record. Both build effect rows the same way: one per supported subject
 * when the subject ability is positive, then one per teacher ability type when the teacher ability
 * is positive. Each row comes from an element container that creates CertificateEffectBlock
 * prefabs under CertificateEffectRoot.
 */
using TMPro;
using UnityEngine;
using FrameworkNs;
using FrameworkNs.UINs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.AssetNs;

using Zennerix;
using Zennerix.School.CertificateSystem;

public class CertificateTips : UIPanelBase
{
    public TextMeshProUGUI certificateName;
    public TextMeshProUGUI certificateDescribe;
    public TextMeshProUGUI obtainTimeText;
    public TextMeshProUGUI obtainSourceText;

    public GameObject obtainTimeTitle;

    public GameObject unlockObject;
    public GameObject lockObject;
    public GameObject completedObject;

    public CertificateUIBlock_small certificateUIBlock_Small;

    public Transform CertificateEffectRoot;

    /// <summary>
    /// Created on the first SetData call and reused after that, so effect rows are recycled across
    /// calls.
    /// </summary>
    SimpleElementContainer<CertificateEffectBlock> certificateEffectUIBlock;

    /// <summary>
    /// Factory the container calls for a new row; it loads the CertificateEffectBlock UI prefab
    /// into the middle UI layer under CertificateEffectRoot.
    /// </summary>
    CertificateEffectBlock CertificateEffectUIBlock()
    {
        return ObjectTable.GetUIDataInstance("CertificateEffectBlock", UILayer.MiddleUI, CertificateEffectRoot).GetComponent<CertificateEffectBlock>();
    }

    public void SetData(CertificateData data)
    {
        certificateName.text = data.GetCertificateName() ?? "";
        // The small icon always gets an Unlock item built from the id alone.
        certificateUIBlock_Small.SetData(data,new CertificateItem(data.Id,CertificateState.Unlock));
        certificateDescribe.text = data.GetCertificateDescribe() ?? "";
        // Generic view: the obtain title, date and source are hidden and the completed mark is
        // shown.
        obtainTimeTitle.gameObject.SetActive(false);
        obtainTimeText.gameObject.SetActive(false);
        obtainSourceText.gameObject.SetActive(false);
        lockObject.SetActive(false);
        completedObject.SetActive(true);
        if(certificateEffectUIBlock==null)
            certificateEffectUIBlock = new SimpleElementContainer<CertificateEffectBlock>(CertificateEffectUIBlock);
        // All effect rows for this certificate are taken within this single container scope.
        using (var scope = certificateEffectUIBlock.InitVisibleElementByScope())
        {
            if(data.supportSubjectTypes.Count>0&&data.SubjectCertificateAblity>0){
                foreach(SubjectType subjectType in data.supportSubjectTypes){
                    // The guard requires a positive value, so the sign is always '+'; e.g. an
                    // ability of 5 gives the subject name followed by +5 through the localized
                    // template.
                    scope.TakeOne().SetData(Framework.I18nMgr.GetFormartText("X科授课效率变化", "{0}授课效率{1}{2}", new object[]{TextTable.SubjectTypeDicText(subjectType),data.SubjectCertificateAblity>0?"+":"-",data.SubjectCertificateAblity}),Module<LessonModule>.Instance.CourseConfig.GetSubjectTypeIcon(subjectType,false));
                }
            };
            if(data.teacherAbilityType.Count>0&&data.TeacherAbilityCertificateAblity>0){
                // This counter advances with the foreach, so teacherAbilityType[index] is the
                // current item.
                int index=-1;
                foreach (var item in data.teacherAbilityType)
                {
                    index++;
                    scope.TakeOne().SetData(string.Format("{0} {1}{2}",TextTable.StaffAbilityTypeDicText(item),data.TeacherAbilityCertificateAblity>0?"+":"-",data.TeacherAbilityCertificateAblity),SpriteTable.GetStaffAbilityIcon(data.teacherAbilityType[index]));

                }
            };

        }
    }

        /// <summary>
        /// Staff view: the same name, icon and effects, plus date, source and lock state from the
        /// staff's own record; the visibility of the obtain objects is left as it was.
        /// </summary>
        public void SetData(Staff staff, CertificateData data)
    {
        certificateName.text = data.GetCertificateName() ?? "";
        certificateUIBlock_Small.SetData(data, new CertificateItem(data.Id, CertificateState.Unlock));
        certificateDescribe.text = data.GetCertificateDescribe() ?? "";

        CertificateItem certificateProcessInfo;
        // Looks up the staff's record by certificate id; the date, source and state below are all
        // read from it.
        staff.Certificates.TryGetValue(data.Id,out certificateProcessInfo);

        GameTimePoint obtainTimeData = certificateProcessInfo.obtainTime;
        obtainTimeText.text = Framework.I18nMgr.GetFormartText("证书获得日期", "获得日期：{0}年{1}月{2}日", new object[] { obtainTimeData.Year, obtainTimeData.Month, obtainTimeData.Day });

        obtainSourceText.text = TextTable.CertificateSourceTypeText(certificateProcessInfo.SourceType);

        // Cultivable shows the lock mark; every other state shows the completed mark.
        if (certificateProcessInfo.State == CertificateState.Cultivable)
        {
            lockObject.SetActive(true);
            completedObject.SetActive(false);
        }
        else
        {
            lockObject.SetActive(false);
            completedObject.SetActive(true);
        }
        if(certificateEffectUIBlock==null)
            certificateEffectUIBlock = new SimpleElementContainer<CertificateEffectBlock>(CertificateEffectUIBlock);
        using (var scope = certificateEffectUIBlock.InitVisibleElementByScope())
        {
            if(data.supportSubjectTypes.Count>0&&data.SubjectCertificateAblity>0){
                foreach(SubjectType subjectType in data.supportSubjectTypes){
                    scope.TakeOne().SetData(Framework.I18nMgr.GetFormartText("X科授课效率变化", "{0}授课效率{1}{2}", new object[]{TextTable.SubjectTypeDicText(subjectType),data.SubjectCertificateAblity>0?"+":"-",data.SubjectCertificateAblity}),Module<LessonModule>.Instance.CourseConfig.GetSubjectTypeIcon(subjectType,false));
                }
            };
            if(data.teacherAbilityType.Count>0&&data.TeacherAbilityCertificateAblity>0){
                int index=-1;
                foreach (var item in data.teacherAbilityType)
                {
                    index++;
                    scope.TakeOne().SetData(string.Format("{0} {1}{2}",TextTable.StaffAbilityTypeDicText(item),data.TeacherAbilityCertificateAblity>0?"+":"-",data.TeacherAbilityCertificateAblity),SpriteTable.GetStaffAbilityIcon(data.teacherAbilityType[index]));

                }
            };
        }
    }
}
