/*
 * Lets a controller Confirm press open a Unity UI Dropdown or a TextMeshPro dropdown through a
 * swappable DropdownInvokeHandle, then raises onOpenDropdown. The handle is initialized in Awake
 * with its owning DropdownFE, and both concrete handles fall back to the first matching component
 * in the children when none is assigned.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.UtilitiesNs;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ProjectSchoolNs.FocusNs
{
	[AddComponentMenu("FE/DropdownFE")]
	[FocusProxyTarget(new Type[] { typeof(Dropdown), typeof(TMP_Dropdown) })]
	public class DropdownFE : SelectableFE
	{
		// Serialized by reference so that the inspector can choose which handle type drives the
		// dropdown.
		[SerializeReference]
		private DropdownInvokeHandle dropdownInvokeHandle;

		[SerializeField]
		private UnityEvent onOpenDropdown;

		public DropdownInvokeHandle DropdownInvokeHandle
		{
			get => dropdownInvokeHandle;
			// Assigning the same handle again does nothing; at play time the old handle is
			// released before the new one is initialized, while in edit mode the value is only
			// stored.
			set
			{
				if (dropdownInvokeHandle == value) return;
				if (Application.isPlaying) dropdownInvokeHandle?.Release();
				dropdownInvokeHandle = value;
				if (Application.isPlaying) dropdownInvokeHandle?.Init(this);
			}
		}

		[SerializeField]
		private InputNs.PresetNs.KeyConfigRef<ButtonKeyConfig> keyConfig = new() { KeyConfig = new ButtonKeyConfig(InputNs.ActionBindNs.ButtonKeyType.Confirm, new I18nText("选择")) };
		private IActionBindHandle<ButtonAB> confirmHandle;

		protected override void Awake()
		{
			base.Awake();
			dropdownInvokeHandle?.Init(this);
		}

		protected override void OnInitController()
		{
			confirmHandle = this.ReqActionBind<ButtonAB>(true);
			confirmHandle.ActionBind.Init(keyConfig);
			confirmHandle.ActionBind.SetCallback(OpenDropdown);
		}

		public void CloseDropdown()
		{
			dropdownInvokeHandle.CloseDropdown();
		}

		// Needs a handle to be assigned; the dropdown is opened before the event listeners run.
		private void OpenDropdown()
		{
			dropdownInvokeHandle.OpenDropdown();
			onOpenDropdown?.Invoke();
		}
	}

	[Serializable]
	public abstract class DropdownInvokeHandle
	{
		public abstract void Init(DropdownFE dropdownFE);
		public abstract void Release();
		public abstract void OpenDropdown();
		public abstract void CloseDropdown();
	}

	[Serializable]
	public class DefaultDropdownInvokeHandle : DropdownInvokeHandle
	{
		[SerializeField]
		[InitComponent(InitComponentAttribute.FindType.Child)]
		private Dropdown dropdown;
		public Dropdown Dropdown { get => dropdown; set => dropdown = value; }

		/// <summary>
		/// An assigned dropdown is kept; otherwise GetComponentInChildren searches this GameObject
		/// and its active children.
		/// </summary>
		public override void Init(DropdownFE dropdownFE)
		{
			if (!dropdown)
			{
				dropdown = dropdownFE.GetComponentInChildren<Dropdown>();
			}
		}

		public override void Release()
		{
		}

		public override void OpenDropdown()
		{
			dropdown.Show();
		}

		public override void CloseDropdown()
		{
			dropdown.Hide();
		}
	}

	[Serializable]
	public class TMP_DropdownInvokeHandle : DropdownInvokeHandle
	{
		[SerializeField]
		[InitComponent(InitComponentAttribute.FindType.Child)]
		private TMP_Dropdown dropdown;
		public TMP_Dropdown Dropdown { get => dropdown; set => dropdown = value; }

		/// <summary>
		/// Same lookup rule as the Unity UI variant, but for TMP_Dropdown.
		/// </summary>
		public override void Init(DropdownFE dropdownFE)
		{
			if (!dropdown)
			{
				dropdown = dropdownFE.GetComponentInChildren<TMP_Dropdown>();
			}
		}

		public override void Release()
		{
		}

		public override void OpenDropdown()
		{
			dropdown.Show();
		}

		public override void CloseDropdown()
		{
			dropdown.Hide();
		}
	}
}
