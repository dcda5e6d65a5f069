/*
 * Defines the choosable options of a dispatch event. The obsolete DispatchOptionNode shows a
 * button per base-class configuration, or a confirm-only box when there is none.
 * DispatchOptionNodeV2 is one option of a DispatchBranchNode dialog. When picked, it runs its
 * onSelect chain, draws one weighted branch, applies that branch's energy change and shows the
 * branch's result box, continuing with the branch output once the box closes. Its runtime fields
 * are filled by DispatchBranchNode beforehand, while MeetCondition and GetProbability walk
 * upstream of its inputs to explain the condition and attribute bonus.
 */
using System.Collections.Generic;
using System.Linq;
using static FrameworkNs.Framework;
using Helpers2;
using Zennerix.MissionSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.DispatchNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using XNode;
using static ProjectSchoolNs.CommonButton;

namespace FrameworkNs.MiniGameNs.Dispatch
{
    [System.Obsolete]
    [Node.NodeWidth(600)]
    public class DispatchOptionNode : BaseOptionBranchNode
    {
        [Multiline(4)]
        public I18nText messageI18n;
        
        public Sprite icon;
        
        public Sprite character;

        public MissionActionLink OnClose;

        /// <summary>
        /// True when there are no configurations, which switches OnAction to a confirm-only box.
        /// </summary>
        private bool noOption => Buttons == null || Buttons.Length == 0;
        protected override void OnAction(string fromPort, ref NodeStateType state)
        {
            var title = titleI18n.GetText().TextProcess(CurrentMission.porperty);
            var exp = messageI18n.GetText().TextProcess(CurrentMission.porperty);

            if (noOption)
            {
                var messageBox = CommonMessageBox.NewBox(title, exp, icon, new []
                {
                    CommonButton.NewConfirmConfig()
                }, true, onCloseCall: ()=>
                {
                    Activate(nameof(OnClose));
                }, templateKey: "DispatchEventMessageBox");

                var dispatchMessageBox = messageBox.GetComponent<DispatchEventMessageBox>();
                if (dispatchMessageBox.character != null)
                {
                    if (character != null)
                    {
                        dispatchMessageBox.character.gameObject.SetActive(true);
                        dispatchMessageBox.character.sprite = character;   
                    }
                    else
                    {
                        dispatchMessageBox.character.gameObject.SetActive(false);
                    }
                }
                return;
            }

            CalculateResults();
            CommonButtonConfig[] buttons = new CommonButtonConfig[Buttons.Length];
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i] = new CommonButtonConfig(Buttons[i].GetText()) {
                    templete = "DispatchOptionButton",
                };

                // Button i activates port "output i"; declaring portName inside the loop gives
                // each handler its own index.
                string portName = $"{nameof(output)} {i}";
                buttons[i].OnClick += () => { Activate(portName); };
            }
            var msgbox = CommonMessageBox.NewBox(title, exp, icon, buttons, true,
                templateKey: "DispatchEventMessageBox");
            
            var messageBoxV2 = msgbox.GetComponent<DispatchEventMessageBox>();
            if (messageBoxV2.character != null)
            {
                if (character != null)
                {
                    messageBoxV2.character.gameObject.SetActive(true);
                    messageBoxV2.character.sprite = character;   
                }
                else
                {
                    messageBoxV2.character.gameObject.SetActive(false);
                }
            }

            var buttonsV2 = msgbox.ButtonRoot.GetComponentsInChildren<DispatchOptionButton>();
            int index = 0;
            foreach (var button in buttonsV2)
            {
                var config = Buttons[index++];
                // hideDescription leaves the button without a prompt.
                button.promptText = config.hideDescription ? null : config.GetDescription();
                // A button whose availableKey is set but absent from the mission's properties is
                // removed; an empty key keeps it.
                if (!string.IsNullOrWhiteSpace(config.availableKey) && !CurrentMission.porperty.ContainPorperty(config.availableKey))
                {
                    button.gameObject.DestroySelf();
                    continue;
                }
                button.messageBox = messageBoxV2;
            }
        }
    }

    [Node.NodeWidth(600)]
    public class DispatchOptionNodeV2 : MissionActionNode
    {
        public MissionActionLink onSelect;

        public I18nText textI18n;
        [Node.HideInNodeUI]
        [Multiline]
        public I18nText descriptionI18n;
        /// <summary>
        /// Other code sets these; GetText and GetDescription read them and prefer a non-empty
        /// override.
        /// </summary>
        public string OverrideText { private get; set; }
        public string OverrideDescription { private get; set; }
        public bool hideIfDisabled;

        /// <summary>
        /// These are weights rather than probabilities. Each element gets an input port
        /// "branchProbability i" whose connected value overrides the stored one, and a branch's
        /// chance is its weight over the sum.
        /// </summary>
        [Input(Node.ShowBackingValue.Unconnected, dynamicPortList = true, connectionType = Node.ConnectionType.Override)]
        public float[] branchProbability;

        /// <summary>
        /// Output of each branch, followed after that branch's result box closes.
        /// </summary>
        public MissionActionLink[] branchTrigger;

        /// <summary>
        /// Result texts per branch, indexed like branchProbability.
        /// </summary>
        [Node.HideInNodeUI]
        [I18nText]
        public DispatchResultInfo[] result;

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

        /// <summary>
        /// For example, i = 2 gives "branchTrigger 2"; DispatchBranchNode uses this to reach each
        /// outcome chain.
        /// </summary>
        public string GetOutputPortName(int i)
        {
            return $"{nameof(branchTrigger)} {i}";
        }
        
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // onSelect runs first, so effects in that chain apply before the failure check and the
            // draw.
            Activate(nameof(onSelect));
            DispatchTask task = DispatchTask.GetTask(CurrentMission);
            if (task.failed) return;
            //根据随机组确定
            float[] probabilities = GetRandomGroup();
            // The drawn index selects the entries of result, deltaHPBranches and branchTrigger.
            int outputIndex = ProbabilityTool.GetCurOne(probabilities);
            var resultInfo = result[outputIndex];
            task.hp += deltaHPBranches[outputIndex];        
            string title = resultInfo.tiltleI18n.GetText().TextProcess(CurrentMission.porperty);
            string exp = resultInfo.messageI18n.GetText().TextProcess(CurrentMission.porperty);

            var buttons = new[]
            {
                CommonButton.NewConfirmConfig()
            };
            var messageBox = CommonMessageBox.NewBox(title, exp, resultInfo.icon, buttons, false, ()=>
            {
                // The branch chain runs only after the box closes; then Fail is called if the task
                // has failed.
                TryActionConnectNode(GetOutputPortName(outputIndex));
                if (task.failed) task.Fail();
            }, "DispatchEventMessageBox", true, true, 90f);
            var dispatchMessageBox = messageBox.GetComponent<DispatchEventMessageBox>();
            dispatchMessageBox.SetData(task);
            dispatchMessageBox.effectRoot.gameObject.SetActive(resultInfo.effects.Count > 0);
            // The prefab serves as a template and stays hidden. Each effect gets an active clone
            // under effectRoot, and effectRoot is shown only when there is at least one effect.
            dispatchMessageBox.effectPrefab.gameObject.SetActive(false);

            foreach (string effect in resultInfo.effects)
            {
                var go = Object.Instantiate(dispatchMessageBox.effectPrefab);
                go.SetActive(true);
                go.transform.SetParent(dispatchMessageBox.effectRoot, false);
                go.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = effect;
            }
        }

        private float[] GetRandomGroup()
        {
            float[] probabilities = new float[branchProbability.Length];
            for (int i = 0; i < branchProbability.Length; i++)
            {
                // Each weight comes from its input port, falling back to the stored value.
                probabilities[i] = GetInputValue($"{nameof(branchProbability)} {i}", branchProbability[i]);
            }

            return probabilities;
        }

        /// <summary>
        /// Returns whether the condition holds and fills reason either way; callers show the reason
        /// when it does not hold.
        /// </summary>
        public bool MeetCondition(out string reason)
        {
            reason = null;
            
            var inputPort = GetInputPort(nameof(condition));
            
            I_PropertyNode propNode = null;
            MathfGraph.ComparisonNode compNode = null;
            MathfGraph.I_ConditionNode condNode = null;
            
            // Walks breadth first through connected input ports, keeping the first property,
            // comparison and condition node found, so the nodes nearest the condition port win.
            if (inputPort.IsConnected)
            {
                Queue<Node> queue = new Queue<XNode.Node>();
                queue.Enqueue(inputPort.Connection.node);

                while (queue.Count > 0)
                {
                    var q = queue.Dequeue();
                    if (propNode == null)
                    {
                        propNode = q as I_PropertyNode;
                    }

                    if (!compNode)
                    {
                        compNode = q as MathfGraph.ComparisonNode;
                    }

                    if (condNode == null)
                    {
                        condNode = q as MathfGraph.I_ConditionNode;
                    }
                    
                    foreach (var port in q.ports.Values)
                    {
                        if (port.direction == XNode.NodePort.IO.Input && port.IsConnected)
                        {
                            var con = port.Connection.node;
                            queue.Enqueue(con);
                        }
                    }
                }
            }

            if (propNode != null)
            {
                reason = $"【{propNode.GetTypeEmoji()}】";
                if (compNode != null)
                {
                    // Greater and GreaterOrEqual take operand b; Less and LessOrEqual take a.
                    // GreaterOrEqual with b = 5 ends the reason in the localized "≥" prefix
                    // followed by 5.
                    float threshold = compNode.comparision switch
                    {
                        Comparision.Greater => compNode.b,
                        Comparision.GreaterOrEqual => compNode.b,
                        Comparision.Less => compNode.a,
                        Comparision.LessOrEqual => compNode.a,
                        _ => compNode.b,
                    };
                    string comparisonString = compNode.comparision switch
                    {
                        Comparision.Greater => I18nMgr.GetText("需要＞"),
                        Comparision.GreaterOrEqual => I18nMgr.GetText("需要≥"),
                        Comparision.Less => I18nMgr.GetText("需要＜"),
                        Comparision.LessOrEqual => I18nMgr.GetText("需要≤"),
                        _ => I18nMgr.GetText("需要="),
                    };
                    reason += $"{comparisonString}{threshold}";
                }
                else
                {
                    reason += "不足";
                }
            }
            else if (condNode != null)
            {
                // Without a property node, a condition node supplies its own reason.
                reason = condNode.GetReason();
            }
            

            // Connected condition value, or the condition field when nothing is connected.
            return GetInputValue(nameof(condition), condition);
        }

        public bool condition = true;

        /// <summary>
        /// Returns the branch's weight over the sum of all weights: weights 6 and 4 give 0.6 for
        /// index 0. When all weights are zero, the float division gives NaN. When a
        /// GetCharacterData node feeds the weight, cause receives the attribute bonus and v2 names
        /// the attribute used.
        /// </summary>
        public float GetProbability(int index, out string cause, ref string v2)
        {
            cause = null;
            string portName = $"{nameof(branchProbability)} {index}";
            var port = GetInputPort(portName);
            MathfGraph.GetCharacterData getCharNode = null;
            if (port.IsConnected)
            {
                Queue<Node> queue = new Queue<XNode.Node>();
                queue.Enqueue(port.Connection.node);
                
                while (queue.Count > 0)
                {
                    var q = queue.Dequeue();
                    if (getCharNode == null)
                    {
                        getCharNode = q as MathfGraph.GetCharacterData;
                    }
                    
                    foreach (var p in q.ports.Values)
                    {
                        if (p.direction == XNode.NodePort.IO.Input && p.IsConnected)
                        {
                            var con = p.Connection.node;
                            queue.Enqueue(con);
                        }
                    }
                }
            }

            // The returned weight and the sum are read with the testing flag off.
            RandomInvokeNode.IsTesting = false;
            float branchValue = GetInputValue(portName, branchProbability[index]);
            
            float sum = GetRandomGroup().Sum();
            if (getCharNode != null)
            {
                //确保一下，不然前面 BranchValueNode 就写死了
                cause = null;
                RandomInvokeNode.IsTesting = true;
                try
                {
                    float v1 = GetInputValue(portName, branchProbability[index]);
                    // The normal read minus the read with the flag on is shown as the attribute
                    // bonus.
                    float skillDelta = branchValue - v1;
                    cause += I18nMgr.GetFormartText("派遣属性成功率加成", "（{0}加成： {1})",
                        getCharNode.GetTypeEmoji(), skillDelta.SignedPercent());
                    v2 = I18nMgr.GetFormartText("key使用x解决", "使用{0}{1}解决", getCharNode.GetTypeEmoji(), getCharNode.GetValueType().ColorRichText(Color.black));
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                RandomInvokeNode.IsTesting = false;
            }

            return branchValue / sum;
        }

        /// <summary>
        /// Runtime values written by DispatchBranchNode.CalculateResults and not saved with the
        /// graph; there is one slot per branch.
        /// </summary>
        [System.NonSerialized]
        public readonly float[] deltaHPBranches = new float[4];

        [System.NonSerialized]
        public OptionDataV2 optionDataV2;

        /// <summary>
        /// Energy and money change of the onSelect chain; DispatchBranchNode checks them to enable
        /// buttons.
        /// </summary>
        [System.NonSerialized]
        public float fixedDeltaHP;
        
        [System.NonSerialized]
        public float fixedMoney;
    }

    /// <summary>
    /// Texts and icon of one branch's result box. showInPrompt decides whether the branch adds to
    /// the generated description, and effect and effects are filled at runtime.
    /// </summary>
    [System.Serializable]
    public class DispatchResultInfo
    {
        public I18nText tiltleI18n;

        [Multiline]
        public I18nText messageI18n;

        public Sprite icon;
        
        public bool showInPrompt = true;
        [System.NonSerialized] public string effect;
        [System.NonSerialized] public readonly List<string> effects = new ();
    }
}
