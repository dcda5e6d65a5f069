/*
 * Provides a left/right arrow picker over an array of strings. It shows the current entry in a
 * text field and reports index changes through onValueChanged. The selectable range runs from
 * selectMinIndex to selectMaxIndex, where -1 for the maximum stands for the last index of
 * Selections. After each change, the arrow buttons are enabled only when a step in that direction
 * stays inside the range. The arrow click listeners are attached in OnEnable and removed in
 * OnDisable, so they are active only while the component is enabled.
 */
using FrameworkNs.UtilitiesNs;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace ProjectSchoolNs
{
    public class CommonUIHorizontalSwitch : MonoBehaviour
    {

        /// <summary>
        /// A backing field for interactable. The setter enables both arrows at once, but any later
        /// selection change recomputes each arrow from the range bounds.
        /// </summary>
        [HideInInspector]
        public bool _interactable;
        public bool interactable
        {
            get => _interactable;
            set
            {
                _interactable = value;
                LeftBtn.interactable = value;
                RightBtn.interactable = value;
            }
        }
        public string[] Selections;
        public int CurrentSelection;
        public Button LeftBtn, RightBtn;
        public TMPro.TextMeshProUGUI text;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        int selectMinIndex = 0;
        /// <summary>
        /// -1 is a sentinel for "last index of Selections" and is resolved in Awake or SetData.
        /// </summary>
        int selectMaxIndex = -1;
        
        void Awake()
        {
            // Resolves the sentinel only while it is unset, so a range that SetData has already
            // stored is kept. It then shows the serialized CurrentSelection without firing
            // onValueChanged.
            if (selectMaxIndex == -1 && Selections != null)
                selectMaxIndex = Selections.Length - 1;
            SetSelection(CurrentSelection, false);
        }

        public void SetData(string[] Selections, int defauleSelection = 0, int selectMinIndex = 0, int selectMaxIndex = -1)
        {
            this.Selections = Selections;
            CurrentSelection = defauleSelection;
            // This call runs while the old bounds are still stored, so the arrow states are
            // recomputed below once the new bounds are in place. Example: 4 selections with
            // default 0 and max -1 give max 3, so the left arrow is off and the right arrow is on.
            SetSelection(CurrentSelection, false);
            if (selectMaxIndex == -1)
            {
                selectMaxIndex = Selections.Length - 1;
            }
            this.selectMinIndex = selectMinIndex;
            this.selectMaxIndex = selectMaxIndex;
            LeftBtn.interactable = CurrentSelection > selectMinIndex;
            RightBtn.interactable = CurrentSelection < selectMaxIndex;
        }

        private void OnEnable()
        {
            // The add in OnEnable is paired with the remove in OnDisable, so re-enabling does not
            // stack duplicate listeners.
            LeftBtn.onClick.AddListener(LastElement);
            RightBtn.onClick.AddListener(NextElement);
        }

        private void OnDisable()
        {
            LeftBtn.onClick.RemoveListener(LastElement);
            RightBtn.onClick.RemoveListener(NextElement);
        }

        /// <summary>
        /// The index is not clamped, and it must be a valid index into Selections. When Selections
        /// is null or empty, nothing changes at all.
        /// </summary>
        public void SetSelection(int SelectionIndex, bool notify = true)
        {
            if (Selections.IsNullOrEmpty())
                return;
            CurrentSelection = SelectionIndex;
            text.text = Selections[CurrentSelection];
            LeftBtn.interactable = CurrentSelection > selectMinIndex;
            RightBtn.interactable = CurrentSelection < selectMaxIndex;

            if (notify)
            {
                onValueChanged?.Invoke(CurrentSelection);
            }
        }

        /// <summary>
        /// 上一个元素
        /// </summary>
        public void LastElement()
        {
            if (Selections.IsNullOrEmpty())
                return;
            // Clamps at the minimum and notifies even when the index did not move. For example,
            // with CurrentSelection 0 and min 0, it stays 0 and onValueChanged still fires with 0.
            CurrentSelection = Mathf.Max(CurrentSelection - 1, selectMinIndex);
            LeftBtn.interactable = CurrentSelection > selectMinIndex;
            RightBtn.interactable = CurrentSelection < selectMaxIndex;
            text.text = Selections[CurrentSelection];
            onValueChanged?.Invoke(CurrentSelection);
        }

        /// <summary>
        /// 下一个元素
        /// </summary>
        public void NextElement()
        {
            if (Selections.IsNullOrEmpty())
                return;
            // Clamps at the maximum. For example, with 3 selections (max 2), pressing right from 2
            // keeps 2, but listeners are still notified.
            CurrentSelection = Mathf.Min(CurrentSelection + 1, selectMaxIndex);
            LeftBtn.interactable = CurrentSelection > selectMinIndex;
            RightBtn.interactable = CurrentSelection < selectMaxIndex;
            text.text = Selections[CurrentSelection];
            onValueChanged?.Invoke(CurrentSelection);
        }

    }
}
