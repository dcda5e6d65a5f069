/*
 * Skeleton node that shows the usual pieces: a factory method that creates the runtime behaviour,
 * setup and shutdown hooks, an outNode exit, and value ports output1 and output2 that forward
 * input1 and input2.
 */
using UnityEngine;
using XNode;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;

namespace CharacterBehaviour
{
    public class CharacterBehaviourNodeTemplate : AbstractCharacterBehaviourNode
    {
		[SerializeField]private bool input1;

		[SerializeField]private bool input2;

		[SerializeField]private Empty outNode;

		[SerializeField]private bool output1;

		[SerializeField]private bool output2;

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new CharacterBehaviourNodeTemplateBehaviour();
		}

		public class CharacterBehaviourNodeTemplateBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CharacterBehaviourNodeTemplate>, ICharacterBehaviorSetupFlowNodeBehaviour
		{
			private bool setupValue;

			private bool startValue;

			private bool outputValue1;

			private bool outputValue2;

			public void Setup()
			{
				this.setupValue = false;
			}

			public void Shutdown()
			{
			}

			protected override void OnStart()
			{
				this.startValue = false;
			}

			protected override void OnEnd()
			{
				this.OutPutNodeName = "outNode";
			}

			/// <summary>
			/// Answers value requests by port field name. Each output reads its matching input
			/// port, falls back to the node's serialized value and stores the result in a field.
			/// Any other port gets null.
			/// </summary>
			protected override object OnGetValue(NodePort nodePort)
			{
				switch(nodePort.fieldName)
				{
				case "output1":
					this.outputValue1 = this.GetInputValue<bool>("input1", this.Node.input1);
					return this.outputValue1;
				case "output2":
					this.outputValue2 = this.GetInputValue<bool>("input2", this.Node.input2);
					return this.outputValue2;
				}
				return null;
			}
		}
	}
}
