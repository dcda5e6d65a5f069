using System;
using System.Collections.Generic;
using ProjectSchoolNs;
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
        /// The override properties are not serialized, so they apply only at runtime. A non-empty
        /// override takes priority over the I18n text.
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

        /// <summary>
        /// These placeholders are substituted in a SubBranchData's text by its Replace method.
        /// </summary>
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
        /// Rebuilds one output link per button, in button order, so button i maps to output[i].
        /// Existing link connections are replaced by new objects.
        /// </summary>
        protected void RefreshOutPutPort()
        {
            
            output = new List<MissionActionLink>();
            for (int i = 0; i < Buttons.Length; i++)
            {
                // Button data connected from the input port overrides the inline value.
                Buttons[i] = GetInputValue($"{nameof(Buttons)} {i}", Buttons[i]);
                
                MissionActionLink link = new MissionActionLink();
                link.name = Buttons[i].textI18n.Value;
                output.Add(link);
            }
        }

        private struct SubBranchData
        {
            public MessageBoxNode mbn;
            public string probability;
            public string cause;
            public string effect;

            public string Replace(string str)
            {
                str = str.Replace(v_Propbability, probability);
                str = str.Replace(v_Cause, cause);
                str = str.Replace(v_Effect, effect);
                return str;
            }
        }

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
