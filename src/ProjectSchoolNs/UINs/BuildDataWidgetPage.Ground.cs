/*
 * Lists ground styles for the ground builder and manages its brush buttons. The entries are the
 * unlocked ground styles followed by mod grounds flagged as buildable. Clicking an entry sets the
 * builder's ground id and starts building. The brush buttons set the builder's CurrentBrush, and
 * OnGUI mirrors that value onto the buttons' selected state. Disabling the page stops the builder
 * if it is drawing.
 */
using System;
using System.Linq;
using Zennerix;
using Zennerix.Map.Object;
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.UINs.ListViewNs.GridViewNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.WorldNs.GroundNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
    public class GroundPartPage : BuildDataPartPage<Ground>
    {
        [SerializeField] private Button[] brushBtns;
        [SerializeField] private GroundUIWidget groundUIWidgetPrefab;

        private void Awake()
        {
            for (var i = 0; i < brushBtns.Length; i++)
            {
                // A copy of i is captured so that each button's handler keeps its own brush index
                // rather than the loop's final value.
                var brushIndex = i;
                brushBtns[i].onClick.AddListener(() => { SetBrush(brushIndex); });
            }
        }

        protected override void OnInitGridView(GridView gridView)
        {
            base.OnInitGridView(gridView);
            gridView.SetCellComponentPrefab(groundUIWidgetPrefab);
        }

        protected override void OnCellClicked(Ground data)
        {
            GlobalToolsModule.groundBuilder.buildGroundID = data.ID;
            GlobalToolsModule.groundBuilder.StartBuild();
        }

        public override bool NeedDisplay()
        {
            return true;
        }

        /// <summary>
        /// Matches by case-insensitive substring of the ground name; a ground with a null or empty
        /// name never matches.
        /// </summary>
        protected override bool IsMatchSearch(Ground data, string searchString)
        {
            var dataGetGroundName = data.GetGroundName();

            if (string.IsNullOrEmpty(dataGetGroundName))
            {
                return false;
            }

            if (dataGetGroundName.Contains(searchString, StringComparison.OrdinalIgnoreCase) == false)
            {
                return false;
            }

            return true;
        }


        protected override void CollectDatas()
        {
            // Unlocked styles are added first, each resolved through GetGround, then mod grounds
            // in dictionary order.
            foreach (var groundStyleId in Module<SchoolModule>.Instance.UnlockGroundStyles)
            {
                var ground = Module<MapModule>.Instance.MapGroundDisplaySubModule.GetGround(groundStyleId);
                AddData(ground);
            }

            foreach (var (_, groundModAsset) in Module<MapModule>.Instance.MapGroundDisplaySubModule.GroundModAssetMap
                         .ModAssetDict)
            {
                if (groundModAsset.SerializeData.CanBuildOnGroundBuilder)
                {
                    AddData(groundModAsset.Data);
                }
            }
        }

        private void SetBrush(int v)
        {
            GlobalToolsModule.groundBuilder.CurrentBrush = v;
        }

        /// <summary>
        /// The selection state is reapplied on every GUI event from CurrentBrush, so it also
        /// follows brush changes made elsewhere; with CurrentBrush 1 and three buttons, button 1 is
        /// selected and buttons 0 and 2 are deselected.
        /// </summary>
        private void OnGUI()
        {
            var currentBrush = GlobalToolsModule.groundBuilder.CurrentBrush;
            for (var i = 0; i < brushBtns.Length; i++)
            {
                if (i == currentBrush)
                {
                    brushBtns[i].OnSelect(null);
                }
                else
                {
                    brushBtns[i].OnDeselect(null);
                }
            }
        }

        private void OnDisable()
        {
            // The builder is stopped only while its state is Drawing.
            if (GlobalToolsModule.groundBuilder.state == GroundBuilder.BuildState.Drawing)
            {
                GlobalToolsModule.groundBuilder.StopBuild();
            }
        }
    }
}
