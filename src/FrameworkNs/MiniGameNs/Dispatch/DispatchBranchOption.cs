/*
 * Builds the dispatch decision dialog. When the node runs, it gathers the option nodes wired to
 * its numbered option ports and walks the graph behind each option. That walk precomputes the
 * option's fixed energy and money change and the text of each random outcome, and the node then
 * shows one message-box button per option. CalculateResults writes runtime fields on each
 * DispatchOptionNodeV2 (fixed costs, per-branch energy, optionDataV2, result effects,
 * description). OnAction copies those fields to the buttons, and the option node reads them again
 * when picked. Buttons are disabled or removed when energy, money or the option's condition falls
 * short.
 */
using System.Collections.Generic;
using System.Linq;
using static FrameworkNs.Framework;
using FrameworkNs.UtilitiesNs;
using Helpers2;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.Subgraph;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using XNode;
using static ProjectSchoolNs.CommonButton;
using Environment = System.Environment;
using MemberInfo = System.Reflection.MemberInfo;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    /// <summary>
    /// Turns its connected DispatchOptionNodeV2 options into the buttons of one dispatch message
    /// box, in port order.
    /// </summary>
    [Node.NodeWidth(600)]
    public class DispatchBranchNode : MissionActionNode
    {
        /// <summary>
        /// Tokens that OptionResultData.Replace swaps for an outcome's success-rate text, cause
        /// text and joined effect text.
        /// </summary>
        public const string v_Propbability = "[p]";
        public const string v_Cause = "[cause]";
        public const string v_Effect = "[effect]";

        public I18nText titleI18n;
        [Multiline(3)]
        public I18nText descriptionI18n;
        public Sprite icon;
        public Sprite characterIcon;
        
        /// <summary>
        /// Each element gets an output port named "options i"; both OnAction and CalculateResults
        /// reach the option nodes through those names.
        /// </summary>
        public MissionActionLink[] options;

        /// <summary>
        /// Static, so all instances share it; it is cleared at the start of each OnAction and
        /// copied with ToArray before use.
        /// </summary>
        private static readonly List<CommonButtonConfig> buttonBuffer = new List<CommonButtonConfig>();
        
        /// <summary>
        /// Connected option nodes in port order; the last loop of OnAction pairs them with the
        /// created buttons by index.
        /// </summary>
        private readonly List<DispatchOptionNodeV2> optionNodes = new List<DispatchOptionNodeV2>();

        protected override void OnAction(string fromPort, ref NodeStateType state)
        {
            var title = titleI18n.GetText().TextProcess(CurrentMission.porperty);
            var desp = descriptionI18n.GetText().TextProcess(CurrentMission.porperty);

            optionNodes.Clear();
            buttonBuffer.Clear();
            
            for (int i = 0; i < options.Length; i++)
            {
                string portName = $"{nameof(options)} {i}";
                var port = GetPort(portName);
                var node = port?.Connection?.node as DispatchOptionNodeV2;
                if (!node)
                {
                    Debug.LogError($"{graph.name} 缺少 DispatchOptionNodeV2");
                    continue;
                }

                optionNodes.Add(node);
            }
            
            //计算结果
            CalculateResults();

            // This loop walks options again rather than optionNodes, so a missing option node here
            // is skipped as well.
            for (int i = 0; i < options.Length; i++)
            {
                string portName = $"{nameof(options)} {i}";
                var node = GetPort(portName)?.Connection?.node as DispatchOptionNodeV2;
                if (!node)
                {
                    continue;
                }

                string text = node.textI18n.GetText();
                // Must follow CalculateResults, which put a fresh optionDataV2 on the node and
                // recomputed the fixed values. The int cast truncates toward zero, so a money
                // change of -12.7 shows as -12.
                node.optionDataV2.deltaHP = (int)node.fixedDeltaHP;
                node.optionDataV2.money = (int)node.fixedMoney;

                CommonButtonConfig button = new CommonButtonConfig(text)
                {
                    templete = "DispatchOptionButton",
                };
                // portName is declared inside the loop, so each click handler captures its own
                // port name.
                button.OnClick += () => { Activate(portName); };
                buttonBuffer.Add(button);
            }

            var messageBox = CommonMessageBox.NewBox(title, desp, icon, buttonBuffer.ToArray(), true,
                templateKey: "DispatchEventMessageBox");
            var dispatchMsgBox = messageBox.GetComponent<DispatchEventMessageBox>();
            // The template may have no character image; when it has one, it is shown only if this
            // node has a characterIcon.
            if (dispatchMsgBox.character)
            {
                if (characterIcon)
                {
                    dispatchMsgBox.character.gameObject.SetActive(true);
                    dispatchMsgBox.character.sprite = characterIcon;
                }
                else
                {
                    dispatchMsgBox.character.gameObject.SetActive(false);
                }
            }
            
            var dispatchTask = DispatchTask.GetTask(CurrentMission);
            dispatchMsgBox.SetData(dispatchTask);
            var buttons = messageBox.ButtonRoot.GetComponentsInChildren<DispatchOptionButton>();
            // Both loops above skip the same unconnected ports, so the k-th button belongs to the
            // k-th entry of optionNodes.
            int j = 0;
            foreach (DispatchOptionButton button in buttons)
            {
                DispatchOptionNodeV2 node = optionNodes[j++];
                button.messageBox = dispatchMsgBox;
                button.SetData(node.optionDataV2);
                
                // With hp 3 and fixedDeltaHP -3 the total is 0, so the button is disabled.
                if (dispatchTask.hp + node.fixedDeltaHP <= 0)
                {
                    button.button.interactable = false;
                    button.promptText = I18nMgr.GetText("精力不足");
                }
            
                // Only a cost is checked: with 10 money and fixedMoney -15 the result is -5 and
                // the button is disabled. A gain never disables it.
                if (node.fixedMoney < 0 && Pathea.Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.money + node.fixedMoney < 0)
                {
                    button.button.interactable = false;
                    button.promptText = I18nMgr.GetText("金钱不足");
                }
            
                string reason;
                // A met condition puts the option description in the prompt, replacing any energy
                // or money prompt, but leaves interactable as it was.
                if (node.MeetCondition(out reason))
                {
                    button.promptText = node.GetDescription();
                    continue;
                }
            
                // A failed condition removes the button when the option asks to be hidden;
                // otherwise the button stays visible, disabled, with the reason text.
                if (node.hideIfDisabled)
                {
                    button.gameObject.DestroySelf();
                    continue;
                }

                button.button.interactable = false;
                button.promptText = reason;
            }
        }

        /// <summary>
        /// Collects options through SubgraphNode connections instead. For each port it takes the
        /// first DispatchOptionNodeV2 inside the subgraph and skips ports without one. It then only
        /// runs the result calculation and shows no dialog.
        /// </summary>
        private void Test()
        {
            optionNodes.Clear();
            for (int i = 0; i < options.Length; i++)
            {
                string portName = $"{nameof(options)} {i}";
                var port = GetPort(portName);
                var node = port?.Connection?.node as SubgraphNode;
                if (node && node.subgraph)
                {
                    var nodeV2 = CollectionUtility.FirstT<DispatchOptionNodeV2>(node.subgraph.nodes);
                    if (nodeV2)
                    {
                        optionNodes.Add(nodeV2);
                    }
                }
            }

            CalculateResults();
        }

        /// <summary>
        /// For each option, walks the onSelect chain breadth first to sum fixed energy and money.
        /// It then walks each branchTrigger chain to gather effects, energy changes and message-box
        /// nodes. Finally it builds the prompt text and fills the outcome messages. Both walks
        /// follow connected MissionActionLink outputs only and stop before a DispatchBranchNode or
        /// BranchValueNode.
        /// </summary>
        private void CalculateResults()
        {
            // Maps each reached node to the output port that reached it; the start node maps to
            // null, which ends the path walk.
            Dictionary<Node, NodePort> visited = new Dictionary<Node, NodePort>();
            Queue<Node> queue = new Queue<Node>();
            for (int i = 0; i < optionNodes.Count; i++)
            {
                DispatchOptionNodeV2 node = optionNodes[i];
                var datas = default(OptionData);
                var optionV2 = new OptionDataV2();
                node.optionDataV2 = optionV2;
                // One slot per branch weight, so subs lines up with branchProbability, the
                // branchTrigger ports, result and deltaHPBranches.
                datas.subs = new OptionResultData[node.branchProbability.Length];
                var nextNode = node.ports["onSelect"]?.Connection?.node;
                if (nextNode)
                {
                    // visited and queue are cleared per option, so earlier walks do not carry over.
                    visited.Clear();
                    queue.Clear();
                    visited.Add(nextNode, null);
                    queue.Enqueue(nextNode);
                    // Reset only when an onSelect connection exists; an option without one keeps
                    // the values from an earlier calculation.
                    node.fixedDeltaHP = 0;
                    node.fixedMoney = 0;
                    while (queue.Count > 0)
                    {
                        var infoNode = queue.Dequeue();
                        if (!infoNode)
                        {
                            continue;
                        }

                        switch (infoNode)
                        {
                            // Adds the delta and ends this path, because the outputs are not
                            // followed; later nodes on the same path are not reached.
                            case ModifyDispatchHPNode dispatchNode:
                                node.fixedDeltaHP += dispatchNode.GetDelta();
                                break;
                            
                            case InvokeGameEventNode invokeGameEventNode
                                when invokeGameEventNode.Event is ModifyValue modifyValue
                                     && modifyValue.modifyType == ModifyValue.ModifyType.EffectMoney:
                                {
                                    float value = modifyValue.value;
                                    // Reads the connected "value" input, defaulting to 0. If that
                                    // read throws, the exception is logged and the stored value is
                                    // kept.
                                    if (invokeGameEventNode.dynamicValue)
                                    {
                                        try
                                        {
                                            value = invokeGameEventNode.GetInputValue("value", 0f);
                                        }
                                        catch (System.Exception e)
                                        {
                                            Debug.LogException(e);
                                        }
                                    }

                                    node.fixedMoney += value;
                                    continue;
                                }
                            
                            default:
                                foreach (var port in infoNode.ports.Values)
                                {
                                    if (port.IsConnected &&
                                        port.direction == NodePort.IO.Output &&
                                        (port.ValueType == typeof(MissionActionLink) ||
                                         port.Connection?.ValueType == typeof(MissionActionLink)))
                                    {
                                        var con = port.Connection.node;
                                        //DispatchBranchNode 意味着进入下一分支了
                                        if (con is DispatchBranchNode || con is BranchValueNode)
                                        {
                                            continue;
                                        }

                                        // Queued only on first arrival, so a node reached by two
                                        // paths is processed once.
                                        if (!visited.ContainsKey(con))
                                        {
                                            queue.Enqueue(con);
                                        }

                                        visited[con] = port;
                                    }
                                }
                                break;
                        }
                    }
                }

                for (int j = 0; j < node.branchProbability.Length; j++)
                {
                    // deltaHPBranches has four slots, so this expects at most four branches.
                    node.deltaHPBranches[j] = 0;
                    // OptionResultData is a struct, so the ref makes writes through data land in
                    // subs itself.
                    ref var data = ref datas.subs[j];
                    //不随机，jump by something else
                    if (j == 0)
                    {
                        try
                        {
                            //或者随机选项只有0
                            if (node.branchProbability.Length > 1)
                            {
                                // The value is branch 0's share of all weights. Weights 3 and 1
                                // give 0.75, shown in green; anything below 0.5 is shown in red.
                                float probability = node.GetProbability(j, out data.cause, ref optionV2.conditionText);
                                optionV2.succeedChance = probability;
                                if (probability >= 0.5)
                                {
                                    data.probability = $"{I18nMgr.GetText("成功率")} <color=#248C00>{probability.Percent()}</color>";
                                }
                                else
                                {
                                    data.probability = $"{I18nMgr.GetText("成功率")} <color=#CD1616>{probability.Percent()}</color>";
                                }
                            }
                            else
                            {
                                // A single branch shows no success rate, and the description step
                                // below then skips the probability line.
                                data.probability = null;
                            }
                        }
                        catch (System.Exception e)
                        {
                            // A fixed text is stored and the exception logged, so the other
                            // branches are still processed.
                            data.probability = "placeholder";
                            Debug.LogException(e);
                        }
                    }
                    // A branch whose "branchTrigger j" port is unconnected gets no effects and
                    // adds nothing to the description.
                    var resultNode = node.GetPort(node.GetOutputPortName(j))?.Connection?.node;
                    if (!resultNode)
                    {
                        continue;
                    }

                    visited.Clear();
                    queue.Clear();
                    visited.Add(resultNode, null);
                    queue.Enqueue(resultNode);
                    while (queue.Count > 0)
                    {
                        var infoNode = queue.Dequeue();
                        if (!infoNode)
                        {
                            continue;
                        }

                        switch (infoNode)
                        {
                            case I_EffectNode effectNode:
                                List<NodePort> path = new List<NodePort>();
                                // Follows the recorded ports back to the start and reverses them,
                                // giving the ports from the branch start to this effect.
                                var prev = visited[infoNode];
                                while (prev != null)
                                {
                                    path.Add(prev);
                                    prev = visited[prev.node];
                                }

                                path.Reverse();
                                
                                if (effectNode is MessageBoxNode mbNode)
                                {
                                    // Kept so its "[effect]" token can be filled after the walk;
                                    // if several are reached, the last one wins.
                                    data.mbn = mbNode;
                                    break;
                                }

                                if (effectNode is ModifyDispatchHPNode modifyHPNode)
                                {
                                    // Summed per branch; the option node applies the entry for the
                                    // branch it draws.
                                    modifyHPNode.isInRandomBranch = true;
                                    node.deltaHPBranches[j] += modifyHPNode.GetDelta();
                                    break;
                                }
                                string effect = null;
                                try
                                {
                                    if (data.effect != null)
                                    {
                                        data.effect += "，";
                                    }
                                    effect = effectNode.GetTextWithSprite();
                                    data.effect += $"<b>{effect}</b>";
                                }
                                catch (System.Exception e)
                                {
                                    // A throwing effect replaces all text gathered so far for this
                                    // branch with its type name.
                                    data.effect = effectNode.GetType().Name;
                                    Debug.LogException(e);
                                }
                                if (!string.IsNullOrWhiteSpace(effect))
                                {
                                    node.result[j].effects.Add(effect);
                                }
                                node.result[j].effect = data.effect;
                                break;
                            
                            default:
                                //可能存在链接的情况
                                if (infoNode is DispatchBranchNode) break;
                                
                                foreach (var port in infoNode.ports.Values)
                                {
                                    if (port.IsConnected &&
                                        port.direction == NodePort.IO.Output &&
                                        (port.ValueType == typeof(MissionActionLink) ||
                                         port.Connection?.ValueType == typeof(MissionActionLink)))
                                    {
                                        var con = port.Connection.node;
                                        if (con is DispatchBranchNode || con is BranchValueNode)
                                        {
                                            continue;
                                        }

                                        // The port is stored only on first arrival, keeping the
                                        // recorded path on the earliest route.
                                        if (!visited.ContainsKey(con))
                                        {
                                            queue.Enqueue(con);
                                            visited[con] = port;
                                        }
                                    }
                                }
                                break;
                        }
                    }

                    // Text is generated only when the outcome is marked showInPrompt and the
                    // option has no written description.
                    if (node.result[j].showInPrompt && string.IsNullOrEmpty(node.descriptionI18n.Value))
                    {
                        if (datas.desrciption != null)
                        {
                            datas.desrciption += Environment.NewLine;
                        }
                        // Only branch 0 adds probability, cause and effect lines; later branches
                        // add at most the separating newline.
                        if (j == 0)
                        {
                            //单条选项没有（概率）
                            if (data.probability != null)
                            {
                                if (string.IsNullOrWhiteSpace(node.result[j].tiltleI18n.Value))
                                {
                                    Debug.LogError($"{node.textI18n.Value} 选项{i} 没有title");
                                }

                                // The template is the probability token plus two spaces. Replace
                                // turns a token with a null value into nothing.
                                datas.desrciption += data.Replace($"{v_Propbability}  ");
                            }

                            if (data.cause != null)
                            {
                                datas.desrciption += data.Replace(v_Cause);
                            }
                        }

                        if (data.effect != null && j == 0)
                        {
                            if (datas.desrciption != null)
                            {
                                datas.desrciption += Environment.NewLine;
                            }

                            datas.desrciption += I18nMgr.GetText("key可能获得的效果", "可能获得的效果") + I18nMgr.GetText("：") + data.Replace(v_Effect);
                        }
                    }
                }

                if (datas.desrciption != null)
                {
                    if (Application.isPlaying)
                    {
                        // In play mode the text becomes what GetDescription returns; in the editor
                        // it is only logged.
                        node.OverrideDescription = datas.desrciption;
                    }
                    else
                    {
                        Debug.Log($"description {i}:\n{datas.desrciption}");        
                    }
                }

                if (datas.subs != null)
                {
                    OptionResultData data = datas.subs[0];
                    for (int j = 0; j < datas.subs.Length; j++)
                    {
                        data = datas.subs[j];
                        if (data.mbn != null)
                        {
                            // Fills "[effect]" with the branch's joined effects. The message is
                            // overwritten in play mode, so the token is gone after the first run
                            // and later runs leave the text unchanged.
                            var message = data.mbn.message.Replace(v_Effect, data.effect);
                            if (Application.isPlaying)
                            {
                                data.mbn.message = message;
                            }
                            else
                            {
                                Debug.Log($"message box {i}-{j}: {message}");
                            }
                        }
                    }    
                }
            }
        }
    }

    /// <summary>
    /// One outcome's text pieces during CalculateResults: the message-box node reached, the colored
    /// success rate, the cause and the joined effects.
    /// </summary>
    struct OptionResultData
    {
        public MessageBoxNode mbn;
        public string probability;
        public string cause;
        public string effect;
        
        /// <summary>
        /// string.Replace treats a null replacement as empty, so a missing piece removes its token.
        /// For example, "[p]  " with probability "X 75%" becomes "X 75%  ".
        /// </summary>
        public string Replace(string str)
        {
            str = str.Replace(DispatchBranchNode.v_Propbability, probability);
            str = str.Replace(DispatchBranchNode.v_Cause, cause);
            str = str.Replace(DispatchBranchNode.v_Effect, effect);
            return str;
        }
    }

    /// <summary>
    /// Values given to DispatchOptionButton.SetData: the attribute text, the fixed energy and money
    /// as whole numbers, and branch 0's chance.
    /// </summary>
    public class OptionDataV2
    {
        public string conditionText;
        public int deltaHP;
        public int money;
        public float succeedChance;
    }
}
