/*
 * Raises onRemove on a right-click only. Other buttons are ignored, and nothing happens without a
 * subscriber.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class StudentSourceSlot : MonoBehaviour, IPointerClickHandler
	{
		public event Action onRemove;
		void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
		{
			if (eventData.button != PointerEventData.InputButton.Right) return;
			onRemove?.Invoke();
		}
	}
}
