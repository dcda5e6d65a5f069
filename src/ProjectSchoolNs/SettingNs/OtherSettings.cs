/*
 * Wraps two general options, daily autosave and the FPS display, as SettingProperties in one
 * SettingPropertyContainer that Init builds once. Revert, Apply and Reset then delegate to that
 * container.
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
    public class OtherSettings : IGameSettings, ISettingProperty
    {
        #pragma warning disable 0414
        private SettingPropertyContainer spc;
        
        [SerializeField]
        private bool autoSaveByDay = true;
        public SettingProperty<bool> AutoSaveByDay { get; private set; }
        
        [SerializeField]
        private bool showFPS;
        public SettingProperty<bool> ShowFPS { get; private set; }

        public void Init(bool isNewSetting)
        {
            if (this.spc != null)
            {
                return;
            }
            
            this.spc = new SettingPropertyContainer();
            
            // The defaults, true for autosave and false for FPS, match the field initializers.
            // Each callback writes the new value back into its serialized field.
            this.spc.AddProperty(this.AutoSaveByDay = new SettingProperty<bool>(true, this.autoSaveByDay, cur => this.autoSaveByDay = cur));
            this.spc.AddProperty(this.ShowFPS = new SettingProperty<bool>(false, this.showFPS, cur => this.showFPS = cur));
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
