/*
 * A stepper control for an integer value, with decrease and increase buttons, a value label, a
 * name and an icon. The value moves by valueSnap on each click or long-press repeat and is clamped
 * to MinPoint and MaxPoint; either limit can come from a getter function instead of a stored
 * field. Refresh redraws the label's text and colour and enables each button only while a step in
 * its direction is possible. Every SetData overload ends with Refresh. Changes made through the
 * buttons also call the onValueChanged callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class PointHandler : MonoBehaviour
    {
        [SerializeField]
        Button decreaseBtn;
        [SerializeField]
        Button increaseBtn;

        [SerializeField] TMP_Text pointText;
        [SerializeField] TMP_Text nameText;
        [SerializeField] Image iconImg;


        int curPoint;
        int minPoint;
        int maxPoint;

        /// <summary>
        /// Called after each button step; SetData and the range setters do not call it.
        /// </summary>
        Action onValueChanged;
        /// <summary>
        /// When set, these getters take precedence over the stored limits. SetData overloads
        /// without getters leave any earlier getters in place.
        /// </summary>
        Func<int> maxValueOverwride;
        Func<int> minValueOverwride;
        public Func<int,string> format;

        /// <summary>
        /// 颜色取决函数，用于变更数字的颜色。函数参数为当前值。
        /// </summary>
        public Func<int, Color> ColorGetter;
        /// <summary>
        /// Amount added or removed on each click or long-press repeat.
        /// </summary>
        public int valueSnap = 1;

        public int CurPoint => curPoint;


        public int MinPoint
        {
            get
            {
                if (minValueOverwride != null)
                {
                    return minValueOverwride();
                }
                return minPoint;
            }
            // Setting a limit redraws at once, so button interactability follows the new range.
            set { minPoint = value; Refresh(); }
        }

        public int MaxPoint
        {
            get
            {
                if (maxValueOverwride != null)
                {
                    return maxValueOverwride();
                }

                return maxPoint;
            }
            set { maxPoint = value; Refresh(); }
        }

        public void Refresh()
        {
            if (format!=null)
            {
                pointText.text = format(curPoint);
            }
            else
            {
                pointText.text = curPoint.ToString();
            }
            // Without ColorGetter, zero is drawn grey and any other value in the notgood key
            // colour.
            if(ColorGetter!=null)
            {
                pointText.color = ColorGetter(curPoint);
            }
            else if (curPoint != 0)
            {
                pointText.color = ColorPlatteUtil.GlobalTable.KeyColor_notgood;
            }
            else
            {
                pointText.color = Color.grey;
            }

            // E.g. with MinPoint 0, MaxPoint 10 and curPoint 10, decrease is enabled and increase
            // is disabled.
            decreaseBtn.interactable = curPoint > MinPoint;
            increaseBtn.interactable = curPoint < MaxPoint;

        }

        void Awake()
        {
            // Long-press components are added at runtime; a click and each long-press event both
            // run the same step.
            var incBtnLong = increaseBtn.gameObject.AddComponent<ButtonOnLongPress>();
            var decBtnLong = decreaseBtn.gameObject.AddComponent<ButtonOnLongPress>();

            incBtnLong.onClick.AddListener(OnIncrease);
            incBtnLong.onLongPress.AddListener(OnIncrease);
            decBtnLong.onClick.AddListener(OnDecrease);
            decBtnLong.onLongPress.AddListener(OnDecrease);
        }

        public void OnIncrease()
        {
            ///增加修行点数
            curPoint += valueSnap;
            // E.g. with valueSnap 5, curPoint 8 and MaxPoint 10, 8 + 5 = 13 is clamped to 10.
            curPoint = Mathf.Min(MaxPoint, curPoint);

            Refresh();
            onValueChanged?.Invoke();
        }
        public void OnDecrease()
        {
            ///减少修行点数
            curPoint -= valueSnap;
            // E.g. with valueSnap 5, curPoint 3 and MinPoint 0, 3 - 5 = -2 is clamped to 0.
            curPoint = Mathf.Max(MinPoint, curPoint);

            Refresh();
            onValueChanged?.Invoke();
        }

        public void SetData(int curPoint, int maxPoint)
        {
            // curPoint is stored as given; only the button steps clamp it to the range.
            this.curPoint = curPoint;
            this.MaxPoint = maxPoint;
            Refresh();
        }

        public void SetData(int curPoint, int minPoint, int maxPoint)
        {
            // The limits are set before curPoint, so their own Refresh calls still show the old
            // value until the final Refresh.
            this.MinPoint = minPoint;
            this.MaxPoint = maxPoint;
            this.curPoint = curPoint;
            Refresh();
        }

        public void SetCallback(Action onValueChanged)
        {
            this.onValueChanged = onValueChanged;
        }

        public void SetData(int curPoint, int maxPoint, string name, Sprite icon, Action onValueChanged)
        {
            this.curPoint = curPoint;
            this.MaxPoint = maxPoint;
            this.onValueChanged = onValueChanged;

            nameText.text = name;
            iconImg.sprite = icon;

            Refresh();
        }

        public void SetData(int curPoint, Func<int> maxPointGetter, Action onValueChanged)
        {
            this.curPoint = curPoint;
            this.maxValueOverwride = maxPointGetter;
            this.onValueChanged = onValueChanged;

            Refresh();
        }
        public void SetData(int curPoint, Func<int> maxPointGetter,Func<int> minPointGetter ,Action onValueChanged)
        {
            this.curPoint = curPoint;
            this.maxValueOverwride = maxPointGetter;
            this.minValueOverwride = minPointGetter;
            this.onValueChanged = onValueChanged;

            Refresh();
        }

        public void SetData(string name, Sprite icon, Action onValueChanged)
        {
            this.onValueChanged = onValueChanged;

            nameText.text = name;
            iconImg.sprite = icon;

            Refresh();
        }

        public void SetData(string name, Sprite icon)
        {
            nameText.text = name;
            iconImg.sprite = icon;

            Refresh();
        }


    }
}
