/*
 * Adds an influence change to the influence module's list when triggered, and displays it as the
 * school influence label followed by the point value.
 */
using FrameworkNs;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class AddInfluenceModifyer : MissionActionNode , I_EffectNode
    {
        public I18nText reasonI18n;
        public int point;

        public float remaing;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The entry takes reasonI18n's key as well as its localized text, followed by point
            // and remaing.
            Module<ProjectSchoolNs.InfluenceNs.InfluenceModule>.Instance.InfluenceAddedList.Add(new ProjectSchoolNs.InfluenceNs.InfluenceModule.InfluenceAdded(reasonI18n.Value, reasonI18n.GetText(), point, remaing));
        }

        public string GetText()
        {
            return Framework.I18nMgr.GetText("学校影响力")+ $" {point}";
        }
    }
}
