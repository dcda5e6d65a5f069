/*
 * UI block for a facility service. Its toggle shows or hides that service's field layer on the
 * map, and its icon comes from the service's displayedService. Its tips are built as a
 * UIFacilityServiceTips under the block.
 */
using Zennerix;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.OrganizationalNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    public class FacilityServiceBlock : DataUIBase<FacilityService>, I_Tipsable
    {
        [SerializeField] Image icon;

        internal readonly Dictionary<string,(int numerator,int denominator)> sources = new Dictionary<string, (int numerator,int denominator)>();

        public Toggle toggle;

        private void Awake()
        {
            toggle.onValueChanged.AddListener(OnToggleValueChanged);
        }

        void OnToggleValueChanged(bool on)
        {
            if (on)
            {
                // Turning on passes the whole service, not its displayedService, as the map layer.
                Module<MapModule>.Instance.mapFieldModule.Show(GenericData);
            }
            else
            {
                //如果取消toggle时先前在显示这个就让他隐藏
                if (Module<MapModule>.Instance.mapFieldModule.currentDisplayLayer == GenericData)
                {
                    Module<MapModule>.Instance.mapFieldModule.Hide();
                }
            }
            
            //防止toggle的选中状态变成点击状态
            if (EventSystem.current.currentSelectedGameObject == this.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// A null service leaves the icon unchanged.
        /// </summary>
        protected override void RefreshUI(FacilityService data)
        {
            if (data == null)
            {
                return;
            }
            
            // The icon comes from data.displayedService rather than from data itself.
            FacilityService showService = data.displayedService;
            icon.sprite = showService.icon;
        }
        


        GameObject I_Tipsable.GetTipsData()
        {
            // The tips block is created under this block and receives both the displayed service
            // and this block; its game object is returned to the caller.
            var block = ObjectTable.GetUIDataInstanceComponment<UIFacilityServiceTips>("", UILayer.MiddleUI, this.transform);
            block.SetData(GenericData.displayedService, this);
            return block.gameObject;
        }
    }
}
