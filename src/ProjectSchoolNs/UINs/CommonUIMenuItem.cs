/*
 * A single menu entry that shows an optional icon and text, sets whether its button is
 * interactable, and forwards clicks to the callback from SetData. The listener is added once in
 * Awake, so SetData can swap the callback without stacking listeners.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs.UINs
{
	public class CommonUIMenuItem : MonoBehaviour
	{
		[SerializeField]
		private Image iconImg;

		[SerializeField]
		private Button btn;

		[SerializeField]
		private TMP_Text titleTxt;

		private Action callback;

		private void Awake()
		{
			btn.onClick.AddListener(OnClick);
		}

		private void OnClick()
		{
			callback?.Invoke();
		}

		public void SetData(string itemMenuText, Sprite itemIcon, Action callback, bool itemInteractable)
		{
			if ((bool)itemIcon)
			{
				iconImg.sprite = itemIcon;
				iconImg.gameObject.SetActive(true);
			}
			else
			{
				iconImg.gameObject.SetActive(false);
			}
			titleTxt.text = itemMenuText;
			((Selectable)(object)btn).interactable = itemInteractable;
			this.callback = callback;
		}
	}
}
