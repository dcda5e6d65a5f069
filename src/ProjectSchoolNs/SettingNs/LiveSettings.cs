/*
 * Holds live-session options (audience cap, title, recruiting, gift reminders) as serialized
 * fields, each wrapped in a SettingProperty inside one SettingPropertyContainer. Init builds the
 * container once. Revert, Apply and Reset only delegate to it and need Init to have run first.
 */
using System;
using FrameworkNs;
using FrameworkNs.SettingNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.SettingNs
{
    [Serializable]
    public class LiveSettings : IGameSettings, ISettingProperty
    {
        #pragma warning disable 0414
        /// <summary>
        /// Null until Init, which checks it so that repeat calls do nothing.
        /// </summary>
        private SettingPropertyContainer spc;

        [SerializeField]
        private int maxLiveUserCount = 10;
        public SettingProperty<int> MaxLiveUserCount { get; private set; }
        
        [SerializeField]
        private string liveTitle = "";
        public SettingProperty<string> LiveTitle { get; private set; }
        
        [SerializeField]
        private bool needRecruit;
        public SettingProperty<bool> NeedRecruit { get; private set; }

        [SerializeField]
        private bool showGiftReminder = true;
        public SettingProperty<bool> ShowGiftReminder { get; private set; }
        
        [SerializeField]
        private int giftReminderThreshold;
        public SettingProperty<int> GiftReminderThreshold { get; private set; }

        public void Init(bool isNewSetting)
        {
            if (this.spc != null)
            {
                return;
            }
            
            this.spc = new SettingPropertyContainer();
            
            // The defaults passed here equal the field initializers (10, empty title, false), and
            // each callback copies a new value back into its field. No range check is made here,
            // so any int, including zero or a negative number, is accepted for MaxLiveUserCount.
            this.spc.AddProperty(this.MaxLiveUserCount = new SettingProperty<int>(10, this.maxLiveUserCount, cur => this.maxLiveUserCount = cur));
            this.spc.AddProperty(this.LiveTitle = new SettingProperty<string>("", this.liveTitle, cur => this.liveTitle = cur));
            this.spc.AddProperty(this.NeedRecruit = new SettingProperty<bool>(false, this.needRecruit, cur => this.needRecruit = cur));
            
            // Gift reminders default to shown, with a threshold of 0.
            this.spc.AddProperty(this.ShowGiftReminder = new SettingProperty<bool>(true, this.showGiftReminder, cur => this.showGiftReminder = cur));
            this.spc.AddProperty(this.GiftReminderThreshold = new SettingProperty<int>(0, this.giftReminderThreshold, cur => this.giftReminderThreshold = cur));
        }

        public void Revert()
        {
            this.spc.Revert();
        }

        public void Apply()
        {
            this.spc.Apply();
        }

        public void Reset()
        {
            this.spc.Reset();
        }
        #pragma warning restore 0414
    }
}
