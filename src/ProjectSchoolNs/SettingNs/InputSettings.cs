/*
 * Holds input options as serialized fields and wraps each one in a SettingProperty registered with
 * a single SettingPropertyContainer. Init builds that container once. Revert, Apply and Reset all
 * delegate to the container, so Init must run before any of them or spc is still null.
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
    [SettingAttribute("InputSettings", true)]
    public class InputSettings : IGameSettings, ISettingProperty
    {
        #pragma warning disable 0414
        /// <summary>
        /// Created by Init. Being non-null also marks the object as already initialised.
        /// </summary>
        private SettingPropertyContainer spc;

        [SerializeField]
        private bool enableAdsorption = true;
        
        [SerializeField]
        private string binding;
        public SettingProperty<string> Binding { get; private set; }
        
        public SettingProperty<bool> EnableAdsorption { get; private set; }

        [SerializeField]
        private bool autoEnterSubInspector;
        public SettingProperty<bool> AutoEnterSubInspector { get; private set; }
        
        [SerializeField]
        private bool autoZoomInFurnitureBuilder;
        public SettingProperty<bool> AutoZoomInFurnitureBuilder { get; private set; }

        public void Init(bool isNewSetting)
        {
            // Repeated calls return here, so properties are never registered twice.
            if (this.spc != null)
            {
                return;
            }
            
            this.spc = new SettingPropertyContainer();
            
            // Each property gets a default, the field's loaded value and a callback that writes
            // the current value back into its serialized field. Defaults are an empty string for
            // the binding and true for adsorption; the two remaining options default to false.
            this.spc.AddProperty(this.Binding = new SettingProperty<string>("", this.binding, cur => this.binding = cur));
            this.spc.AddProperty(this.EnableAdsorption = new SettingProperty<bool>(true, this.enableAdsorption, cur => this.enableAdsorption = cur));
            
            this.spc.AddProperty(this.AutoEnterSubInspector = new SettingProperty<bool>(false, this.autoEnterSubInspector, cur => this.autoEnterSubInspector = cur));
            this.spc.AddProperty(this.AutoZoomInFurnitureBuilder = new SettingProperty<bool>(false, this.autoZoomInFurnitureBuilder, cur => this.autoZoomInFurnitureBuilder = cur));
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
