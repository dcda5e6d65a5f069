/*
 * Keeps a counter badge of broken facilities, broken furniture and damaged walls from the map's
 * broken-asset submodule, and shows it only while that total is above zero and no disaster is
 * running. Check rebuilds a snapshot list on every broken-list change and at each disaster end,
 * while a disaster start hides the badge outright. Clicking clears the UI state stack and opens
 * the earthquake result panel.
 */
using System.Collections.Generic;
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.WorldNs;
using TMPro;
using UnityEngine;
using static FrameworkNs.Framework;

namespace ProjectSchoolNs.UINs.ReminderNs
{
    public class BrokenAssetReminder : ReminderUIBase
    {
        /// <summary>
        /// Snapshot of all three broken collections taken by the last Check; OnClick reads only its
        /// count, while the tip text reads the module live.
        /// </summary>
        private readonly List<I_Selecteable> brokenAssets = new List<I_Selecteable>();

        public TextMeshProUGUI counter;

        public override void Awake()
        {
            base.Awake();

            Module<MapModule>.Instance.brokenAssetSubModule.onBrokenListChange += Check;
            // These two handlers work as a pair: a disaster start hides the badge, Check refuses
            // to run until the disaster is over, and the end event then rechecks.
            Module<DisasterModule>.Instance.onDisasterStart += HideReminder;
            Module<DisasterModule>.Instance.onDisasterEnd += Check;
        }

        private void HideReminder()
        {
            ShowReminder = false;
        }

        private void OnDestroy()
        {
            brokenAssets.Clear();
            Module<DisasterModule>.Instance.onDisasterStart -= HideReminder;
            Module<DisasterModule>.Instance.onDisasterEnd -= Check;
            Module<MapModule>.Instance.brokenAssetSubModule.onBrokenListChange -= Check;
        }

        public override void DestoryTipsData(GameObject destoryObject)
        {
            Helpers.DestroySelf(destoryObject);
        }

        public override GameObject GetTipsData()
        {
            var brokenFurnitureCount = Module<MapModule>.Instance.brokenAssetSubModule.brokenFurnitures.Count;
            var brokenOrganizationCount = Module<MapModule>.Instance.brokenAssetSubModule.brokenOrgs.Count;
            var holeFurnitureCount = Module<MapModule>.Instance.brokenAssetSubModule.holeFurnitures.Count;

            var text = I18nMgr.GetText("key损坏监听器tips", "设施及家具被损坏：");

            // Each count adds its own line only when nonzero, so with 2 broken facilities and no
            // broken furniture or walls the tip is the header plus one line.
            if (brokenOrganizationCount > 0) text += I18nMgr.GetFormartText("key损坏监听器设施", "\n有{0}个设施需要修复", brokenOrganizationCount);
            if (brokenFurnitureCount > 0) text += I18nMgr.GetFormartText("key损坏监听器家具", "\n有{0}个家具需要修复", brokenFurnitureCount);
            if (holeFurnitureCount > 0) text += I18nMgr.GetFormartText("key墙体损坏", "\n有{0}个墙体需要修复", holeFurnitureCount);

            return TipsUtility.GetTextTips(text);
        }

        public override void Check()
        {
            // While a disaster runs, the list and counter keep their old values, so broken-list
            // changes during it show up only at the end-of-disaster Check.
            if (Module<DisasterModule>.Instance.isInDisaster) return;

            brokenAssets.Clear();
            brokenAssets.AddRange(Module<MapModule>.Instance.brokenAssetSubModule.brokenOrgs);
            brokenAssets.AddRange(Module<MapModule>.Instance.brokenAssetSubModule.brokenFurnitures);
            brokenAssets.AddRange(Module<MapModule>.Instance.brokenAssetSubModule.holeFurnitures);

            counter.text = brokenAssets.Count.ToString();
            ShowReminder = brokenAssets.Count > 0;
        }

        public override void OnClick()
        {
            if(brokenAssets.Count == 0) return;

            var panel = ObjectTable.GetUIDataInstanceComponment<EarthquakeResultPanel>("EarthquakeResultPanel");

            UI_Main.Instance.PopAllStates();
            UI_Main.Instance.PushState(panel);
        }
    }
}
