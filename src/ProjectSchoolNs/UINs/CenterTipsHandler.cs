/*
 * Shows short centered text tips, each in a pooled slot, and skips blank text or text that is
 * already on screen. Add creates the pool on first use, tracks the slot and its text, and starts a
 * two-second display. When the slot reports its removal, RemoveMessageSlot recycles it and frees
 * its text.
 */
using FrameworkNs.PoolNs;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class CenterTipsHandler : MonoBehaviour
	{
		[SerializeField]
		private CenterTipsSlot slotPrefab;

		[SerializeField]
		private Transform parent;

		private MonoObjectPool<CenterTipsSlot> slotPool;

		private readonly List<CenterTipsSlot> slots = new List<CenterTipsSlot>();

		private readonly HashSet<string> slotContents = new HashSet<string>();

		public CenterTipsSlot SlotPrefab => slotPrefab;

		public Transform SlotParent => parent;

		public CenterTipsSlot Add(string content)
		{
			if (string.IsNullOrWhiteSpace(content))
			{
				return null;
			}
			// HashSet.Add returns false for text that is already showing, so the same tip never
			// appears twice at once.
			if (!slotContents.Add(content))
			{
				return null;
			}
			if (slotPool == null)
			{
				slotPool = new MonoObjectPool<CenterTipsSlot>(slotPrefab, parent, false);
			}
			CenterTipsSlot centerTipsSlot = slotPool.TakeOne();
			slots.Add(centerTipsSlot);
			centerTipsSlot.StartShow(content, 2f, RemoveMessageSlot);
			return centerTipsSlot;
		}

		private void RemoveMessageSlot(CenterTipsSlot centerTipsSlot)
		{
			if (slots.Count <= 0)
			{
				return;
			}
			int index = slots.IndexOf(centerTipsSlot);
			if (index >= 0)
			{
				slots.RemoveAt(index);
				slotPool.Recycle(centerTipsSlot);
				// Content is still readable here because recycling only hides the slot; OnTake
				// clears it when the slot is reused.
				slotContents.Remove(centerTipsSlot.Content);
			}
		}
	}
}
