/*
 * Shows one subject's course progress for a character. SetData stores the SubjectProgress and its
 * Course, and sets the name, icon and tip text. Update then copies the progress into the slider
 * and the percentage label every frame, switching to a completed look at full progress.
 */
using FrameworkNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ProjectSchoolNs;

public class CharacterSubjectProgressPanelV2 : MonoBehaviour,I_Tipsable
{
    public Image subjectIcon;
    public TMPro.TextMeshProUGUI subjectName;
    public TMPro.TextMeshProUGUI progressText;
    public SampleSlider progress;
    public SubjectProgress subject;
    public TipsBlock tipsBlock;
    public Image ProgressImage;
    public Image completedIcon;
    public Color colorDefault;
    public Color colorCompleted;
    
    #region  Tipsable相关的方法
    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public bool Tipsable => true;

    public GameObject GetTipsData()
    {
        return  TipsUtility.GetTextTips(course.GetComment());
    }
    #endregion

    public void SetData(SubjectProgress preogress)
    {
        subject = preogress;
        course = preogress.Course;
        subjectName.text =course.GetCourseName();
        subjectIcon.sprite = course.iconBig;
        tipsBlock.OverrideTipsData = course.GetCourseName();
    }
    Course course;
    private void Update()
    {
        // 更新百分比文字
        progress.value = subject.Progress;
        // The progress is floored to a whole percent; for example, 0.678 becomes 67%.
        progressText.text = Mathf.FloorToInt(subject.Progress * 100).ToString("0") + "<size=14>%</size>";
        // At 1 or more the bar takes colorCompleted and the completed icon replaces the percentage
        // text. Below that, the default colour and the text come back.
        if (progress.value >= 1f)
        {
            ProgressImage.color = colorCompleted;
            completedIcon.gameObject.SetActive(true);
            progressText.gameObject.SetActive(false);
        }
        else
        {
            ProgressImage.color = colorDefault;
            completedIcon.gameObject.SetActive(false);
            progressText.gameObject.SetActive(true);
        }
    }
}
