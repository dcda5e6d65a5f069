/*
 * Shows one student's study status as a list element. It has a slider with the student's current
 * major progress and a fill bar coloured by how the current course is going, or a placeholder when
 * the slot is empty. Left clicks open the student's character menu. Pointer-enter events are
 * passed up to an enclosing PanelEvent. Tips are built and recycled through callbacks supplied by
 * the owner.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.UINs.CharacterNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class StudentStudyStatusUIElement : MonoBehaviour,IPointerClickHandler,IPointerEnterHandler,I_Tipsable
    {
        [SerializeField]
        Image front;
        [SerializeField]
        Image currentProgress;
        [SerializeField]
        SampleSlider slider;

        [SerializeField]
        GameObject nullObject;
        [SerializeField]
        HighlightUIElement highlight;

        public HighlightUIElement Highlight => highlight;

        Student student;

        public Student Student => student;
        [NonSerialized]
        public Func<StudentStudyStatusUIElement,GameObject> OnGetTipsDataWithContent;
        [NonSerialized]
        public Action<GameObject> OnRecycleGetTipsData;

        public void SetEmpty()
        {
            student = null;
            // Checking activeSelf first skips SetActive calls when the objects are already in the
            // wanted state.
            if (slider.gameObject.activeSelf)
            {
                slider.gameObject.SetActive(false);
            }
            if (!nullObject.gameObject.activeSelf)
            {
                nullObject.SetActive(true);
            }
        }

        public void SetData(Student student, in CharacterCourseState characterCourseState)
        {
            this.student = student;

            slider.value = student.GetCurrentMajorProgress();

            front.fillAmount = characterCourseState.Progress;

            // Course progress picks the colouring: 1 or more is awesome; otherwise IsNormal gives
            // good and anything else gives bad. E.g. Progress 0.6 with IsNormal false gives the
            // bad material and colour.
            if (characterCourseState.Progress >= 1)
            {
                front.material = ColorPlatteUtil.GlobalTable.awesomeMat;
                currentProgress.color = ColorPlatteUtil.GlobalTable.KeyColorImage_awesome;
            }
            else if (characterCourseState.IsNormal)
            {
                front.material = ColorPlatteUtil.GlobalTable.goodMat;
                currentProgress.color = ColorPlatteUtil.GlobalTable.KeyColorImage_good;
            }
            else
            {
                front.material = ColorPlatteUtil.GlobalTable.badMat;
                currentProgress.color = ColorPlatteUtil.GlobalTable.KeyColorImage_bad;
            }

            if (!slider.gameObject.activeSelf)
            {
                slider.gameObject.SetActive(true);
            }
            if (nullObject.gameObject.activeSelf)
            {
                nullObject.SetActive(false);
            }
        }
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if(student==null)
            {
                return;
            }

            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // The menu takes a list of character entities; here the list holds only this
            // student's.
            var list = new List<global::Zennerix.CharacterSystem.CharacterEntity>
            {
                student.CharacterEntity
            };
           
            StudentUIUtil.ShowMenu(this.transform as RectTransform, list);

            // Asks the UI manager to refresh tips after the menu opens.
            Singleton<UIManager>.Instance.RequestRefreshTips();
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
            // The search starts at the parent, so this element itself is never taken as the
            // PanelEvent.
            var father=transform.parent.GetComponentInParent<PanelEvent>();
            if(father!=null)
            {
                father.OnPointerEnter(eventData);
            }
        }

        /// <summary>
        /// Tips are offered only while a student is bound.
        /// </summary>
        public bool Tipsable => student!=null;

        public GameObject GetTipsData()
        {
            return OnGetTipsDataWithContent?.Invoke(this);
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            // The owner's recycle callback takes precedence; the object is destroyed only when no
            // callback is set.
            if (OnRecycleGetTipsData!=null)
            {
                OnRecycleGetTipsData(destoryObject);
                return;
            }
            Destroy(destoryObject);
        }
    }

}
