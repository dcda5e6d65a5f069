/*
 * Base for reminder badges: subclasses decide visibility through Check, build hover text with
 * GetTipsData and handle clicks in OnClick. Setting ShowReminder calls Show or Hide only when the
 * value changes. Show plays the tween forward and moves the badge under the reminder panel's root,
 * Hide plays it back, and PutInDarkRoom moves it under the panel's dark room. Awake wires the
 * button click to OnClick and gives the attached ReminderFE a confirm-key binding for the child
 * button.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Tween;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public abstract class ReminderUIBase : MonoBehaviour, I_Tipsable, IEventSystemHandler
    {
        private TweenPlayer reminderTween;
        private Button btn;
        private bool showReminder;

        /// <summary>
        /// The component is looked up on first access and cached; the getter repeats the lookup
        /// while the result is still null.
        /// </summary>
        public TweenPlayer ReminderTween
        {
            get
            {
                if (reminderTween == null)
                {
                    reminderTween = gameObject.GetComponent<TweenPlayer>();
                }

                return reminderTween;
            }
        }

        public Button Btn
        {
            get
            {
                if (btn == null)
                {
                    btn = gameObject.GetComponent<Button>();
                }

                return btn;
            }
        }

        public bool ShowReminder
        {
            get => showReminder;
            set
            {
                if (value != showReminder)
                {
                    showReminder = value;
                    if (showReminder)
                    {
                        Show();
                    }
                    else
                    {
                        Hide();
                    }
                }
            }
        }

        public abstract void DestoryTipsData(GameObject destoryObject);

        public virtual void Awake()
        {
            Btn.onClick.AddListener(OnClick);

            // GetComponentInChildren searches this GameObject first, so a button on the badge
            // itself is chosen over child buttons.
            var reminderFE = ObjectUtility.GetOrAddComponent<ReminderFE>(gameObject);
            var button = gameObject.GetComponentInChildren<Button>();
            if (button)
            {
                reminderFE.ButtonInvokeHandle = new DefaultButtonInvokeHandle
                {
                    Button = button
                };

                reminderFE.KeyConfig = new KeyConfigRef<ButtonKeyConfig>
                {
                    KeyConfig = new ButtonKeyConfig { KeyType = ButtonKeyType.Confirm }
                };
            }
        }

        public bool Tipsable => true;

        public abstract GameObject GetTipsData();

        public virtual void Show()
        {
            ReminderTween.SetForwardDirectionAndEnabled();
            transform.SetParent(ReminderUIPanel.Instance.Root);
        }

        public virtual void Hide()
        {
            // Raising the time to at least 0.01 before playing back means a badge under the root
            // whose tween sits at 0 still has some span to run back over.
            if (transform.parent == ReminderUIPanel.Instance.Root)
            {
                ReminderTween.normalizedTime = Mathf.Max(0.01f, ReminderTween.normalizedTime);
            }

            ReminderTween.SetBackDirectionAndEnabled();
        }

        public void PutInDarkRoom()
        {
            transform.SetParent(ReminderUIPanel.Instance.DarkRoom);
        }

        public abstract void Check();
        public abstract void OnClick();
    }
}
