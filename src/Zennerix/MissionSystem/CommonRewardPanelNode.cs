/*
 * A mission node that opens the common reward panel on the top UI layer with itself as data, and
 * follows onClosePanel once the panel is destroyed. On init, it empties its item counts and effect
 * list and stores both in the mission's properties under fixed keys.
 */
using System.Collections.Generic;
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.GameItemNs;
using FrameworkNs;
using ProjectSchoolNs.UINs;
using XNode;

namespace Zennerix.MissionSystem
{
    public class CommonRewardPanelNode : MissionActionNode
    {
        [I18nText]
        public string title;
        public MissionActionLink onClosePanel;
        [UniqueId]
        public string titleI18n;
        /// <summary>
        /// Maps item templates to amounts; the field is readonly, so the same instance stays
        /// registered across re-inits.
        /// </summary>
        internal readonly Dictionary<GameItem, int> items= new Dictionary<GameItem, int>();
        internal readonly List<I_Effect> effects= new List<I_Effect>();

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var commonRewardPanel=ObjectTable.GetUIDataInstanceComponment<CommonRewardPanel>(layer:UILayer.TopUI);
            commonRewardPanel.SetData(this);
            // The panel's destruction, not any button, is what continues the mission.
            commonRewardPanel.onDestroy += () =>
            {
                Activate(nameof(this.onClosePanel));
            };
        }

        protected override void OnInitNode()
        {
            // The dictionary and the effects are both cleared, and both are shared with the mission
            // under fixed keys.
            items.Clear();
            effects.Clear();
            CurrentMission.porperty.SetPorperty("item list", items);
            CurrentMission.porperty.SetPorperty("effect list", effects);
        }
    }
}
