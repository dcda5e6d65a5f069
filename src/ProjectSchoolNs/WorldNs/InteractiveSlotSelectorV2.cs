/*
 * Serializable value that refers to an interactive slot type by an integer ID. Equality, hashing
 * and the shared comparer use only that ID. The == and != operators also compare directly against
 * InteractiveSlotSelector, and the type converts implicitly to and from it by copying the ID. The
 * interactiveSlotBlock property looks the block up in the map module's dictionary on every access.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ProjectSchoolNs.WorldNs;
using FrameworkNs;
using UnityEngine;
namespace ProjectSchoolNs.WorldNs
{
	[System.Serializable]
	public struct InteractiveSlotSelectorV2 : System.IEquatable<InteractiveSlotSelectorV2>
	{
		/// <summary>
		/// ID-only comparer, matching Equals, for use by dictionaries and sets keyed by this
		/// struct.
		/// </summary>
		public static IEqualityComparer<InteractiveSlotSelectorV2> InteractiveSlotTypeIDComparer { get; } = new InteractiveSlotTypeIDEqualityComparer();
		public int InteractiveSlotTypeID;
		
		/// <summary>
		/// A read-only mirror of the ID; its setter discards any assigned value.
		/// </summary>
		public int IDShow { get => InteractiveSlotTypeID; set {} }
		public InteractiveSlotBlockV2 interactiveSlotBlock
		{
			get
			{
				// An ID missing from the dictionary yields the default value, because TryGetValue
				// leaves its out value at default.
				Module<MapModule>.Instance.InteractiveSlotIdDic.TryGetValue(InteractiveSlotTypeID, out var interactiveSlotBlockV2);
                return interactiveSlotBlockV2;
			}
		}

		public static bool operator ==(InteractiveSlotSelectorV2 a, InteractiveSlotSelectorV2 b) => a.InteractiveSlotTypeID == b.InteractiveSlotTypeID;
		public static bool operator !=(InteractiveSlotSelectorV2 a, InteractiveSlotSelectorV2 b) => a.InteractiveSlotTypeID != b.InteractiveSlotTypeID;

		public static bool operator ==(InteractiveSlotSelectorV2 a, InteractiveSlotSelector b) => a.InteractiveSlotTypeID == b.InteractiveSlotTypeID;
		public static bool operator !=(InteractiveSlotSelectorV2 a, InteractiveSlotSelector b) => a.InteractiveSlotTypeID != b.InteractiveSlotTypeID;

		public static bool operator ==(InteractiveSlotSelector a, InteractiveSlotSelectorV2 b) => a.InteractiveSlotTypeID == b.InteractiveSlotTypeID;
		public static bool operator !=(InteractiveSlotSelector a, InteractiveSlotSelectorV2 b) => a.InteractiveSlotTypeID != b.InteractiveSlotTypeID;

		public override bool Equals(object obj)
		{
			// Any other type, including a boxed InteractiveSlotSelector, is unequal here, even
			// though == treats a V2 and a V1 with the same ID as equal.
			if (obj is InteractiveSlotSelectorV2)
			{
				var other = (InteractiveSlotSelectorV2) obj;
				return Equals(other);
			}

			return false;
		}

		/// <summary>
		/// The ID itself is the hash, which matches the ID-only equality.
		/// </summary>
		public override int GetHashCode()
		{
			return InteractiveSlotTypeID;
		}

		public static implicit operator InteractiveSlotSelector(InteractiveSlotSelectorV2 index) => new ()
		{
			InteractiveSlotTypeID = index.InteractiveSlotTypeID,
		};
		public static implicit operator InteractiveSlotSelectorV2(InteractiveSlotSelector index) => new ()
		{
			InteractiveSlotTypeID = index.InteractiveSlotTypeID,
		};

		public bool Equals(InteractiveSlotSelectorV2 other) => InteractiveSlotTypeID == other.InteractiveSlotTypeID;


		private sealed class InteractiveSlotTypeIDEqualityComparer : IEqualityComparer<InteractiveSlotSelectorV2>
		{
			public bool Equals(InteractiveSlotSelectorV2 x, InteractiveSlotSelectorV2 y) => x.InteractiveSlotTypeID == y.InteractiveSlotTypeID;
			public int GetHashCode(InteractiveSlotSelectorV2 obj) => obj.InteractiveSlotTypeID;
		}
	}
}
