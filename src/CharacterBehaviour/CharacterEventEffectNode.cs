/*
 * Applies a list of character event effects when flow reaches the node, then continues through
 * outNode. The target enum selects the receivers: the node's own character, one character from the
 * TargetCharactrer port, or every character in a collection from that port. Each effect call is
 * wrapped so that an exception is logged and the remaining effects still run, and null entries are
 * skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CharacterNs;

namespace CharacterBehaviour
{
    [NodeWidth(600)]
    public class CharacterEventEffectNode : AbstractCharacterBehaviourNode
    {
		public enum Target
		{
			self,
			targetCharacrter,
			characters
		}

		public Empty inNode;

		[Output(connectionType = ConnectionType.Override)]
		public Empty outNode;

		public Zennerix.MissionSystem.CharacterEventEffect[] characterEffect;

		/// <summary>
		/// Selects the receivers; range is only consulted in self mode.
		/// </summary>
		public Target target;

		/// <summary>
		/// >0则为范围效果，否则为单体效果
		/// </summary>
		[Tooltip(">0则为范围效果，否则为单体效果")]
		public float range;

		/// <summary>
		/// Serves as the port read in the targetCharacrter and characters modes.
		/// </summary>
		public bool TargetCharactrer;

		/// <summary>
		/// True for the two modes that read the TargetCharactrer port.
		/// </summary>
		private bool showTargetPort
		{
			get
			{
				Target target = this.target;
				return target==Target.targetCharacrter||target==Target.characters;
			}
		}

		protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
		{
			return new CharacterEventEffectNodeBehaviour();
		}

		public class CharacterEventEffectNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<CharacterEventEffectNode>
		{
			protected override void OnStart()
			{
				// With no effects configured, an error naming the graph is logged and the node
				// ends without applying anything.
				if (CollectionUtility.IsNullOrEmpty(Node.characterEffect))
				{
					Debug.LogError("行为图："+Graph.name+"中的角色效果节点配置为空，检查");
					End();
				}
				else
				{
					switch (Node.target)
					{
					case Target.self:
						{
							Zennerix.CharacterSystem.CharacterEntity owner = CharacterEntity;
							Zennerix.CharacterSystem.CharacterEntity characterEntity=owner;
							foreach (Zennerix.MissionSystem.CharacterEventEffect characterEventEffect in Node.characterEffect)
							{
								try
								{
                                    // A positive range treats every effect as a position effect
                                    // centred on the character.
                                    if (Node.range>0)
                                    {
								        if(characterEventEffect!=null)
								        characterEventEffect.Invoke(CharacterEntity.Position, Node.range);
                                    }
                                    else
                                    {
								        if(characterEventEffect!=null)
								        characterEventEffect.Invoke(characterEntity);
                                    }
                                }
								catch (Exception e)
								{
									Debug.LogException(e);
								}
							}
							break;
						}
					case Target.targetCharacrter:
						{
							// Read as a single character with a null fallback; the effects receive
							// whatever the port yields.
							Zennerix.CharacterSystem.CharacterEntity characterEntity = this.GetInputValue<Zennerix.CharacterSystem.CharacterEntity>("TargetCharactrer", null);
							foreach (Zennerix.MissionSystem.CharacterEventEffect characterEventEffect2 in Node.characterEffect)
							{
								try
								{
									if (characterEventEffect2!=null)
								characterEventEffect2.Invoke(characterEntity);
								}
								catch (Exception e2)
								{
									Debug.LogException(e2);
								}
							}
							break;
						}
					case Target.characters:
						{
							// The same port is read here as a sequence, and every effect is
							// applied to each character in list order.
							foreach (Zennerix.CharacterSystem.CharacterEntity characterEntity in this.GetInputValue<IEnumerable<Zennerix.CharacterSystem.CharacterEntity>>("TargetCharactrer", null))
							{
								foreach (Zennerix.MissionSystem.CharacterEventEffect characterEventEffect3 in Node.characterEffect)
								{
									try
								{
									if(characterEventEffect3!=null)
									characterEventEffect3.Invoke(characterEntity);
								}
									catch (Exception e3)
									{
										Debug.LogException(e3);
									}
								}
							}
							break;
						}
					}
					// Ends after all effects have run, in every target mode.
					End();
				}
			}

			protected override void OnEnd()
			{
				OutPutNodeName = "outNode";
			}
		}
	}
}
