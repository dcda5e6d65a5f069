/*
 * A mission node that registers itself in the mission's properties under its key; the inspector it
 * provides is a button with the localised text, and pressing that button follows OnButtonClick.
 */
using UnityEngine;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(500)] // based on value size
    public class CommonButtonNode : MissionActionNode, I_CustomInspectorProvider
    {
        [SerializeField]
        [Tooltip("没有实际作用, 但是要避免重名")] 
        private string key;
        [SerializeField] 
        private I18nText textI18n;

        public MissionActionLink OnButtonClick;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (key == null)
            {
                // A missing key is replaced by the current frame number, so two nodes keyed in the
                // same frame would get the same key.
                key = Time.frameCount.ToString();
            }
        
            CurrentMission.porperty.SetPorperty(key, this);
        }

        GameObject I_CustomInspectorProvider.GetInspector()
        {
            return CommonButton.NewButton(new CommonButton.CommonButtonConfig(textI18n.GetText(),
                () =>
                {
                    this.TryActionConnectNode(nameof(OnButtonClick));
                })).gameObject;
        }
    }
}
