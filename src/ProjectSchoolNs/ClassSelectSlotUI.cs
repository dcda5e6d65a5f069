/*
 * A slot that holds one chosen class. Either button opens a ClassSelectBox on the top UI layer at
 * selectBoxPivot, and the box calls Select with the class the user picks. A right click clears the
 * slot again unless Lock has been set. Deselect resets both selected and the visuals. It runs on
 * Awake and whenever the slot is disabled, so a choice does not survive the slot being hidden.
 */
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class ClassSelectSlotUI : MonoBehaviour
    {

        public Button emptyButton;

        public Button selectedButton;

        public GameObject selectedRoot;

        public RectTransform selectBoxPivot;

        public Class selected { get; private set; }

        public Image classIcon;

        public Image gradeIcon;

        public Image gradeIconBG;

        public TextMeshProUGUI className;

        public TextMeshProUGUI SlotName;

        public TweenPlayer showTween;

        public StudentPortraitCard deanCard;

        public UIEventAgent eventAgent;

        ClassSelectBox box;

        /// <summary>
        /// While true, right clicks do not deselect and selectedButton cannot open the picker.
        /// </summary>
        bool locked;

        private void Awake()
        {
            emptyButton.onClick.AddListener(OpenSelectBox);
            selectedButton.onClick.AddListener(OpenSelectBox);

            eventAgent.onPointerClick += (eventData) =>
            {
                if (locked)
                { 
                    return;
                }
                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    Deselect();
                }
            };

            // The slot starts empty, so the selected visuals are hidden before any choice is made.
            Deselect();
        }

        private void OnDisable()
        {
            Deselect();

            // The popup is created on the top UI layer rather than under this slot, so it has to
            // be closed explicitly here.
            if (box)
            {
                box.Close();
                box = null;
            }
        }

        public void OpenSelectBox()
        {
            // A slot keeps at most one popup. Once Close destroys the box, Unity's object test
            // turns false, so a later click can open a new one.
            if (box)
            {
                return;
            }
            box = Zennerix.ObjectTable.GetUIDataInstanceComponment<ClassSelectBox>(layer: UILayer.TopUI);
            box.transform.position = selectBoxPivot.position;
            box.SetData(this);

            var forceFocus = box.gameObject.AddComponent<ForcePushObjectInspector>();
            forceFocus.OnDisableTrigger = true;
            forceFocus.TriggerStateDirty = true;
        }

        public void Select(Class c)
        {
            emptyButton.interactable = false;
            selectedRoot.SetActive(true);
            showTween.SetForwardDirectionAndEnabled();

            selected = c;

            // The selected root and tween are already switched on before this check. A class that
            // tests false therefore returns with only selected updated and the details left
            // unchanged.
            if (!c)
            {
                return;
            }

            classIcon.sprite = c.GetIcon();

            gradeIcon.sprite = c.gradeIcon;
            gradeIconBG.color = ColorPlatteUtil.GetGradeColor(c.gridLevel);

            className.text = c.GetName();

            SlotName.text = c.ClassDean.GetJobSlotName();

            var e = c.ClassDean.Character;
            if (e != null)
            {
                deanCard.SetData(e);
            }
            // The dean portrait is hidden when the class has no dean. Its data is set only when a
            // dean exists.
            deanCard.gameObject.SetActive(e != null);
        }

        public void Deselect()
        {
            selected = null;

            classIcon.sprite = null;

            gradeIcon.sprite = null;
            className.text = null;

            emptyButton.interactable = true;
            selectedRoot.SetActive(false);
            // Setting normalizedTime to 0 rewinds the show tween, so the next Select plays it from
            // the start.
            showTween.normalizedTime = 0;
        }

        public void Lock(bool locked)
        {
            this.locked = locked;
            // Only selectedButton follows the lock; emptyButton keeps its current state.
            selectedButton.interactable = !locked;
        }
    }
}
