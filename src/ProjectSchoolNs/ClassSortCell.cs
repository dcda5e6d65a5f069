/*
 * A cell in the class sort panel that shows one ClassSortAgent. Its buttons pass the agent to
 * ClassSortPanel.instance to move it up, move it down or delete it. RefreshUI shows the class name
 * and icon, or an empty mask when the agent has no class, and plays the tween once when the agent
 * is flagged as modified.
 */
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class ClassSortCell : DataUIWidgetBase<ClassSortPanel.ClassSortAgent>
    {

        public TextMeshProUGUI className;
        public Image icon;
        public Button moveUp;
        public Button moveDown;
        public Button delete;
        public GameObject emptyMask;
        public TweenPlayer tween;
     
     
     
     
        /// <summary>
        /// Listeners are added once; each handler reads Data when clicked, so it acts on whichever
        /// agent the cell currently shows.
        /// </summary>
        private void Awake()
        {
            moveUp.onClick.AddListener(MoveClassUpper);
            moveDown.onClick.AddListener(MoveClassLower);
            delete.onClick.AddListener(DeleteClass);
        }

        private void DeleteClass()
        {
            ClassSortPanel.instance.DeleteClass(Data);
        }

        private void MoveClassLower()
        {
            ClassSortPanel.instance.MoveDown(Data);
        }

        private void MoveClassUpper()
        {
            ClassSortPanel.instance.MoveUp(Data);
        }


        protected override void RefreshUI(ClassSortPanel.ClassSortAgent data)
        {
            if (data== null)
            {
                return;
            }
            emptyMask.SetActive(data.curclass == null);
            if (data.curclass != null)
            {
                className.text = data.curclass.GetLongName();
                icon.sprite = data.curclass.GetIcon(false);   
            }

            // The tween is reset to its start before being enabled forward, so it replays in full
            // each time.
            if (data.isModify)
            {
                tween.normalizedTime = 0;
                tween.SetForwardDirectionAndEnabled();
            }
            // Clearing the flag keeps later refreshes of the same agent from replaying the tween.
            data.isModify = false;
        }
    }
}
