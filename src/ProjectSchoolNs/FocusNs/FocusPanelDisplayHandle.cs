using System;
using FrameworkNs;
using ProjectSchoolNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs.FocusNs
{
	[Serializable]
	public class FocusPanelDisplayHandle
	{
		[SerializeField]
		[InitComponent]
#if ODIN_INSPECTOR
		[Sirenix.OdinInspector.ShowDrawerChain]
#endif
		private BaseFocusPanel baseFocusPanel;

		[SerializeField]
		[FormerlySerializedAs("type")]
		private FocusContainerSubLayerType subLayerType = FocusContainerSubLayerType.Middle0;
		[SerializeField]
		private FocusContainerLayerType layerType;
		public BaseFocusPanel BaseFocusPanel
		{
			get => this.baseFocusPanel;
			set => this.baseFocusPanel = value;
		}

		public FocusContainerLayerType LayerType
		{
			get => this.layerType;
			set => this.layerType = value;
		}
		public FocusContainerSubLayerType SubLayerType
		{
			get => this.subLayerType;
			set => this.subLayerType = value;
		}

		private bool isOpen = false;
		private object owner = null;
		public void Init(object owner)
		{
			this.owner = owner;
		}

		public void SetOpen(bool isOpen)
		{
			if (isOpen)
			{
				this.Open();
				return;
			}

			this.Close();
		}

		public void Open()
		{
			if (this.isOpen)
			{
				return;
			}

			this.isOpen = true;
			Singleton<FocusManager>.Instance.RegisterFocusContainer(this.layerType, this.subLayerType, this.baseFocusPanel, this.owner ?? this);
		}
		
		public void ReOpen()
		{
			// 如果之前已经打开，先取消注册
			if (this.isOpen)
			{
				Singleton<FocusManager>.Instance.UnregisterFocusContainer(this.layerType, this.subLayerType, this.baseFocusPanel, this.owner ?? this);
			}

			this.isOpen = true;
			Singleton<FocusManager>.Instance.RegisterFocusContainer(this.layerType, this.subLayerType, this.baseFocusPanel, this.owner ?? this);
		}

		public void Close()
		{
			if (!this.isOpen)
			{
				return;
			}

			this.isOpen = false;
			Singleton<FocusManager>.Instance.UnregisterFocusContainer(this.layerType, this.subLayerType, this.baseFocusPanel, this.owner ?? this);
		}
	}
}
