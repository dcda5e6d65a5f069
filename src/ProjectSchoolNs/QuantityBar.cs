/*
 * An integer stepper made of a text field and plus/minus buttons. Awake adds long-press handling
 * to both buttons, so a click or a held press steps by valueSnap, and it routes edited text
 * through SetValue. SetData supplies the start value, the change callback and a range function.
 * Every path writes through the Count setter, which calls OnValueChanged when the value actually
 * changes and notification isn't suppressed, then refreshes the text and button states.
 */
using System;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class QuantityBar : MonoBehaviour
    {
        public TMP_InputField inputer;
        public Button sub;

        public Button add;
        [CanBeNull][NonSerialized] public Action<int> OnValueChanged;
        /// <summary>
        /// Returns (min, max) as x and y. When it is null, SetValue and RefreshButtonState fall
        /// back to the full int range.
        /// </summary>
        [CanBeNull][NonSerialized] public Func<Vector2Int> minMaxRange;
        public int valueSnap = 1;
        /// <summary>
        /// This backing field is shown read-only in the inspector; write through Count so listeners
        /// and buttons update.
        /// </summary>
        [Unity.Collections.ReadOnly] public int count;
        public int Count
        {
            get { return count; }
            set
            {
                // Assigning an equal value is ignored entirely: no callback and no button refresh.
                if (count != value)
                {
                    count = value;
                    if (!dontNotify)
                    {
                        OnValueChanged?.Invoke(count);
                    }
                    RefreshButtonState();
                }
            }
        }
        /// <summary>
        /// This flag is true only while SetValueNotNotify assigns Count.
        /// </summary>
        private bool dontNotify;

        void Awake()
        {
            // Click and long-press both feed the same step method, so holding a button repeats the
            // step.
            ButtonOnLongPress btnOnLongPress = add.gameObject.AddComponent<ButtonOnLongPress>();
            ButtonOnLongPress btnOnLongPressSub = sub.gameObject.AddComponent<ButtonOnLongPress>();

            btnOnLongPress.onClick.AddListener(OnIncrease);
            btnOnLongPress.onLongPress.AddListener(OnIncrease);
            
            btnOnLongPressSub.onClick.AddListener(OnDecrease);
            btnOnLongPressSub.onLongPress.AddListener(OnDecrease);
            
            inputer.onEndEdit.AddListener(SetValue);
            inputer.contentType = TMP_InputField.ContentType.IntegerNumber;
        }

        void OnIncrease()
        {
            // Unlike SetValue, this calls minMaxRange with no null fallback, so SetData must have
            // supplied it before a button press. With Count 9, valueSnap 5 and range (0, 10), the
            // result is 10.
            Vector2Int minMax = minMaxRange();
            // The value is clamped before it goes through the setter, so a listener never sees a
            // value outside the range.
            Count = Mathf.Clamp(Count + valueSnap, minMax.x, minMax.y);
            RefreshButtonState();
            OnValueChanged?.Invoke(Count);
        }
        
        void OnDecrease()
        {
            Vector2Int minMax = minMaxRange();
            Count = Mathf.Clamp(Count - valueSnap, minMax.x, minMax.y);
            RefreshButtonState();
            OnValueChanged?.Invoke(Count);
        }

        public void SetData(int currentValue, Action<int> onvalueChanged, Func<Vector2Int> minMaxRange)
        {
            // The range is stored before Count so the refresh triggered by the setter already uses
            // it. If currentValue equals the current count, the setter does nothing and no
            // callback fires.
            this.minMaxRange = minMaxRange;
            inputer.contentType = TMP_InputField.ContentType.IntegerNumber;
            OnValueChanged = onvalueChanged;
            Count = currentValue;
        }

        void SetValue(string arg0)
        {
            Vector2Int minMax = new Vector2Int(Int32.MinValue, Int32.MaxValue);
            if (minMaxRange != null)
            {
                minMax = minMaxRange();
            }
            // Unparseable text leaves value at 0 before clamping, so an empty field with range (1,
            // 99) becomes 1.
            int.TryParse(arg0, out int value);
            value = Mathf.Clamp(value, minMax.x, minMax.y);
            Count = value;
            RefreshButtonState();
        }

        void RefreshButtonState()
        {
            Vector2Int minMax = new Vector2Int(Int32.MinValue, Int32.MaxValue);
            if (minMaxRange != null)
            {
                minMax = minMaxRange();
            }
            // The text is rewritten without notify so the field's own change events don't fire.
            inputer.SetTextWithoutNotify(Count.ToString());
            add.interactable = Count <= minMax.y;
            sub.interactable = Count >= minMax.x;
        }

        public void SetValueNotNotify(int value)
        {
            // The flag suppresses only the setter's callback; the button state still refreshes.
            dontNotify = true;
            Count = value;
            dontNotify = false;
        }

    }

}
