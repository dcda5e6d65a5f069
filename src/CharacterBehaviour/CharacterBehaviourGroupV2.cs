/*
 * Data types for behaviour graphs. MemoryLink pairs a value with a memory key, for handing to a
 * group being started. CharacterBehaviourGroupV2 is the graph asset itself, holding its identity,
 * priority settings and animation overrides. Empty and SubBehaviorPort are empty serializable
 * classes, and Empty serves as the type of the flow ports in the nodes.
 */
using Helpers2;


using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using System;
using System.Collections.Generic;
using XNode;
using UnityEngine.Serialization;

namespace CharacterBehaviour
{
	public struct MemoryLink
	{
		public object memory;
		public string key;
		public object CreateByType<T>(Zennerix.Common.PorpertyObject.ValueType type)
		{
			return Zennerix.Common.PorpertyObject.CreateByType<T>(type);
		}
		/// <summary>
		/// Replaces memory with a new value of the chosen property type, built by
		/// PorpertyObject.CreateByType; a type not listed leaves memory null. As a struct method,
		/// it changes only the instance it is called on, so a call on a copy taken from a list
		/// leaves the list entry as it was.
		/// </summary>
		public void CreateValue(Zennerix.Common.PorpertyObject.PorpertyType type, Zennerix.Common.PorpertyObject.ValueType valueType)
		{
			object obj = null;
			switch (type)
			{
				case Zennerix.Common.PorpertyObject.PorpertyType.Bool:
					obj = CreateByType<bool>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Int:
					obj = CreateByType<int>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Float:
					obj = CreateByType<float>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Long:
					obj = CreateByType<long>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Vector2:
					obj = CreateByType<Vector2>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Vector2Int:
					obj = CreateByType<Vector2Int>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Vector3:
					obj = CreateByType<Vector3>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Vector3Int:
					obj = CreateByType<Vector3Int>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Vector4:
					obj = CreateByType<Vector4>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.Bounds:
					obj = CreateByType<Bounds>(valueType);
					break;
				case Zennerix.Common.PorpertyObject.PorpertyType.String:
					obj = CreateByType<string>(valueType);
					break;
			}

            memory = obj;
		}

		public MemoryLink(object memory, string key)
		{
			this.memory = memory;
			this.key = key;
		}
	}
	
	[CreateAssetMenu(fileName = "New CharacterBehaviourGroupV2", menuName = "DataTable/Character/CharacterBehaviourGroupV2")]
	public class CharacterBehaviourGroupV2 : NodeGraph, I_HavePriority
	{
		[FrameworkNs.UniqueId]
		public long Id;

		/// <summary>
		/// Not serialized, so it is not saved with the asset and is 0 after loading.
		/// </summary>
		[NonSerialized]
		public long InstanceId;

		public bool isUnique;

		public bool EndOnGroupPause;

		public bool DebugTag;

		public bool UseDynamicPriority;
		public float priority;

		/// <summary>
		/// Explicit interface property that maps I_HavePriority.priority onto the public field, so
		/// both read and write the same value.
		/// </summary>
		float I_HavePriority.priority { get => priority; set => priority = value; }

		public bool ChangePriorityByTime;
		public float priorityAdded;
		public Vector2 minmaxpriority;

		public UnityEngine.AnimationCurve priorityByDuration;

		public Vector2 randomInitialPriorityRange;

		public int rootNodeID;

		/// <summary>
		/// FormerlySerializedAs lets assets that stored this list as OverAnimationState still load
		/// it.
		/// </summary>
		[FormerlySerializedAs("OverAnimationState")]
		public List<CharacterAnimationStateWeight> OverwrideAnimationState;

		/// <summary>
		/// Looks up the graph's node list with rootNodeID through TryGet.
		/// </summary>
		public Node rootNode
		{
			get
			{
				return nodes.TryGet<Node>(rootNodeID);
			}
		}

		public override string ToString()
		{
			return "Character Behavior: " + base.name;
		}

	}

	[Serializable]
	public class Empty
	{
	}
	[Serializable]
	public class SubBehaviorPort
	{

	}

}
