/*
 * UI panel that lists the DLC entries whose config in DLCManager has showInDlcList set, in config
 * order, through a DLCPathConfigView that uses dlcElementUIPrefab for its cells.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.DLCNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.ListViewNs;
using UnityEngine;

namespace ProjectSchoolNs
{
    public class DLCBar : UIPanelBase
    {
        [SerializeField] 
        DLCPathConfigView _dlcPathConfigView;
        [SerializeField]
        DLCElementUI dlcElementUIPrefab;

        protected override void Awake()
        {
            base.Awake();

            // Set once in Awake, so the list is already in Select mode before any OpenPanel fills
            // it.
            _dlcPathConfigView.ListViewContext.SelectMode = SelectMode.Select;
        }

        public override void OpenPanel()
        {
            base.OpenPanel();

            var dlcConfigs = new List<DLCPathConfig>();
            foreach (var config in Singleton<DLCManager>.Instance.Config.configMapper)
            {
                if (config.showInDlcList)
                {
                    dlcConfigs.Add(config);
                }
            }

            // The prefab is set before UpdateContents, which receives a freshly filtered list on
            // every open.
            _dlcPathConfigView.SetCellComponentPrefab(dlcElementUIPrefab);
            
            _dlcPathConfigView.UpdateContents(dlcConfigs);
        }
    }
}
