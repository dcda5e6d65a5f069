/*
 * Applies a change to the school score through the school score module. Key and Value are read
 * from connected ports when present and from the stored fields otherwise.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.SchoolScoreNs;

namespace Zennerix.MissionSystem
{
    public class ModifySchoolScoreNode : MissionActionNode,I_EffectNode
    {
        public string Key;

        public int Value;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var key = GetInputValue("Key", Key);
            var value = GetInputValue("Value", Value);

            Module<SchoolScoreModule>.Instance.ModifyScore(key, value);
        }
        
        /// <summary>
        /// The display text puts the stored Key and Value fields after a localized label.
        /// </summary>
        public string GetText()
        {
            return $"{Framework.I18nMgr.GetText("学校分数：")}{Key}{Value}";
        }
    }
}
