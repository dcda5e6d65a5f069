/*
 * Describes one speech choice: a title, option buttons with one output link per button, and a
 * stage that marks the choice as picking a theme or a topic. When run, the node hands itself to
 * the mission's speech panel via SetData and activates no link itself, so the panel drives what
 * follows. If no panel is found, nothing happens. The subMission port resolves a mission graph
 * asset from subMissionID through the mission module.
 */
using System.Collections.Generic;
using System.Linq;
using FrameworkNs;
using Zennerix.GameItemSystem;
using Zennerix.MissionSystem;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using Node = XNode.Node;

namespace ProjectSchoolNs.MiniGameNs.SpeechGameNs
{
    [Node.NodeWidth(600)]
    public class SpeechBranchNode : MissionActionNode
    {
        public I18nText titleI18n;

        [I18nText(true)][Node.HideInNodeUI]
        public SpeechOption[] Buttons;

        /// <summary>
        /// Override connections mean each dynamic output port holds at most one connection; a new
        /// link replaces the old one.
        /// </summary>
        [Node.Output(Node.ShowBackingValue.Never, dynamicPortList = true, typeConstraint = Node.TypeConstraint.None, connectionType = Node.ConnectionType.Override), Node.HideInNodeUI]
        public List<MissionActionLink> output;

        public SpeechBranchType  stage;

        /// <summary>
        /// Not serialized, so it has to be set at runtime before the subMission port is read.
        /// </summary>
        [System.NonSerialized, HideInInspector]
        public long        subMissionID;

        public MissionGrph subMission;

        public MissionActionLink onPickTheme;
        public MissionActionLink noTheme;

        public MissionActionLink onPickTopic;

        /// <summary>
        /// True for both the theme-choosing and topic-choosing stages.
        /// </summary>
        public bool hasSubMission => isChoosingTheme || isChoosingTopic;

        public bool isChoosingTheme => stage == SpeechBranchType.ChooseTheme;

        public bool isChoosingTopic => stage == SpeechBranchType.ChooseTopic;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var speechPanel = CurrentMission.porperty.GetPorperty("SpeechPanel").value as SpeechPanel;
            if (!speechPanel) return;

            speechPanel.SetData(this);
        }

        protected override object OnGetValue(NodePort port)
        {
            // Any other port, or a missing mission module, yields null. Otherwise the result is
            // whatever TryGetMissionGrphAsset writes to grph.
            if (port.fieldName == nameof(subMission) && Module<MissionModule>.Instance != null)
            {
                Module<MissionModule>.Instance.TryGetMissionGrphAsset(subMissionID, out var grph);
                return grph;
            }

            return null;
        }

        protected void RefreshPorts()
        {
            // Rebuilds output from scratch with one link per button, in button order, then removes
            // every dynamic input port.
            output = new List<MissionActionLink>();
            for (int i = 0; i < Buttons.Length; i++)
            {
                var link = new MissionActionLink();
                // 没有作用，用于为节点进行命名
                link.name = Buttons[i].textI18n.Value;
                output.Add(link);
            }

            foreach (NodePort port in DynamicInputs.ToArray()) RemoveDynamicPort(port.fieldName);
        }
    }
}
