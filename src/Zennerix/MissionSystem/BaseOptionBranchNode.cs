/*
 * Defines button configs for option nodes and an obsolete base node that turns each button into an
 * output port. It builds each button's description from what the graph does after that port. An
 * OptionConfig lets a runtime override replace its localized text or description. The placeholders
 * [p], [cause] and [effect] in a description template are filled per branch with its chance, its
 * cause and its joined effect texts.
 */
using System;
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.UtilitiesNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Serializable]
    public struct OptionConfig
    {
        public Sprite icon;
        public I18nText textI18n;
        /// <summary>
        /// Auto-properties are not serialized by Unity, so this override lives only at runtime; a
        /// non-empty value wins over textI18n in GetText.
        /// </summary>
        public string OverrideText { get; set; }
        public I18nText descriptionI18n;
        public string OverrideDescription { get; set; }
        public bool hideDescription;
        public string availableKey;

        [PostI18nText]
        public string GetText()
        {
            if (!string.IsNullOrEmpty(OverrideText))
            {
                return OverrideText;
            }
            return textI18n.GetText();
        }

        [PostI18nText]
        public string GetDescription()
        {
            if (!string.IsNullOrEmpty(OverrideDescription))
            {
                return OverrideDescription;
            }
            return descriptionI18n.GetText();
        }
    }

    /// <summary>
    /// 可选项及提示的基类
    /// </summary>
    [Obsolete]
    public abstract class BaseOptionBranchNode : MissionActionNode
    {
        public I18nText titleI18n;

        protected const string v_Propbability = "[p]";
        protected const string v_Cause = "[cause]";
        protected const string v_Effect = "[effect]";

        [Input(ShowBackingValue.Unconnected, dynamicPortList = true)]
        [I18nText(true)]
        [HideInNodeUI]
        public OptionConfig[] Buttons;
        [Output(ShowBackingValue.Never, connectionType = ConnectionType.Override, dynamicPortList = true)]
        public List<MissionActionLink> output;//相应的输出口

        /// <summary>
        /// Rebuilds the output list with one link per button, named by the button's text key.
        /// First, each button is replaced by the value on its input port "Buttons i", keeping the
        /// stored config when that port is unconnected.
        /// </summary>
        protected void RefreshOutPutPort()
        {
            
            output = new List<MissionActionLink>();
            for (int i = 0; i < Buttons.Length; i++)
            {
                Buttons[i] = GetInputValue($"{nameof(Buttons)} {i}", Buttons[i]);
                
                MissionActionLink link = new MissionActionLink();
                link.name = Buttons[i].textI18n.Value;
                output.Add(link);
            }
        }

        /// <summary>
        /// Fills each button's description from the graph behind its output: after a
        /// RandomInvokeNode every branch adds one line (its chance, cause and effects), otherwise
        /// the single path does. The button's description text is the template of the
        /// placeholders; the effects also fill the [effect] of each path's message box.
        /// </summary>
        protected void CalculateResults()
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                var data = default(OptionBranchData);
                // Only the node connected directly to the button's output is checked for a
                // RandomInvokeNode.
                var next = GetPort($"{nameof(output)} {i}")?.Connection?.node;
                data.rin = next as RandomInvokeNode;
                if (data.rin != null)
                {
                    data.subs = new SubBranchData[data.rin.probability.Length];
                    for (int j = 0; j < data.subs.Length; j++)
                    {
                        ref var sub = ref data.subs[j];
                        // Each random branch keeps its chance as a percent string and its cause,
                        // and collects the effects of whatever its "OutPort j" leads to.
                        sub.probability = data.rin.GetProbability(j, out sub.cause).Percent();
                        CollectEffects(data.rin.GetPort("OutPort " + j)?.Connection?.node, ref sub);
                    }
                }
                else
                {
                    data.useDefault = true;
                    CollectEffects(next, ref data.noSub);
                }

                var template = Buttons[i].descriptionI18n.GetText();
                // With an empty template, the button keeps its previous OverrideDescription.
                // Effects were still collected, so message boxes already have their [effect]
                // filled.
                if (string.IsNullOrEmpty(template))
                {
                    continue;
                }

                if (data.useDefault)
                {
                    data.desrciption = data.noSub.Replace(template);
                }
                else
                {
                    // Example: two random branches give two lines, each the template filled with
                    // that branch's values, joined by a newline.
                    foreach (var sub in data.subs)
                    {
                        if (data.desrciption != null)
                        {
                            data.desrciption += Environment.NewLine;
                        }
                        data.desrciption += sub.Replace(template);
                    }
                }

                Buttons[i].OverrideDescription = data.desrciption;
            }
        }

        /// <summary>
        /// Walks the action links from start up to the next option node; effect nodes are not
        /// walked past. The effect texts are joined into sub.effect and the first message box is
        /// kept in sub.mbn, its [effect] filled.
        /// </summary>
        private static void CollectEffects(Node start, ref SubBranchData sub)
        {
            if (!start)
            {
                return;
            }

            // Breadth-first; visited keeps a node reached by two links from being read twice.
            var visited = new HashSet<Node> { start };
            var queue = new Queue<Node>();
            queue.Enqueue(start);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                // A message box ends that path, and only the first one found is kept.
                if (node is MessageBoxNode mbn)
                {
                    if (sub.mbn == null)
                    {
                        sub.mbn = mbn;
                    }
                    continue;
                }

                if (node is I_EffectNode effectNode)
                {
                    if (sub.effect != null)
                    {
                        // Effect texts are joined with a full-width comma, each one wrapped in
                        // bold tags.
                        sub.effect += "，";
                    }
                    sub.effect += $"<b>{effectNode.GetTextWithSprite()}</b>";
                    continue;
                }

                foreach (var port in node.ports.Values)
                {
                    // Only connected action-link outputs are followed, not value ports, and option
                    // nodes are never entered.
                    if (port.IsConnected && port.direction == NodePort.IO.Output &&
                        port.ValueType == typeof(MissionActionLink))
                    {
                        var con = port.Connection.node;
                        if (con && !(con is BaseOptionBranchNode) && visited.Add(con))
                        {
                            queue.Enqueue(con);
                        }
                    }
                }
            }

            // The message is edited on the node itself, so once [effect] is replaced it stays
            // filled in the graph.
            if (sub.mbn != null)
            {
                sub.mbn.message = sub.mbn.message.Replace(v_Effect, sub.effect);
            }
        }

        private struct SubBranchData
        {
            public MessageBoxNode mbn;
            public string probability;
            public string cause;
            public string effect;

            /// <summary>
            /// A null value, as effect is when no effect node was found, removes the placeholder,
            /// because string.Replace treats a null new value as empty.
            /// </summary>
            public string Replace(string str)
            {
                str = str.Replace(v_Propbability, probability);
                str = str.Replace(v_Cause, cause);
                str = str.Replace(v_Effect, effect);
                return str;
            }
        }

        /// <summary>
        /// Per-button scratch data: either subs for random branches or noSub for a single path,
        /// chosen by useDefault; desrciption starts as null so the first line gets no leading
        /// newline.
        /// </summary>
        private struct OptionBranchData
        {
            public string desrciption;
            public RandomInvokeNode rin;
            public SubBranchData[] subs;
            public SubBranchData noSub;
            public bool useDefault;
        }
    }
}
