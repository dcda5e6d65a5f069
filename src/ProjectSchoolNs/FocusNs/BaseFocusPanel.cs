/*
 * A panel that serves as both the root focus container and its own root sub-container, registering
 * itself with the FocusManager singleton while open. Open, Close and SetOpen check isOpen, so
 * repeated calls register or unregister only once, while ReOpen always ends with a new
 * registration. The panel doesn't store the layer and sub-layer, so callers must pass Close the
 * same pair they passed to Open. Push and pop requests from sub-containers go to the manager, and
 * activation callbacks run the virtual hook before the public event.
 */
using System;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
	public class BaseFocusPanel : MonoBehaviour, IFocusContainer, IFocusSubContainer
	{
		protected bool isOpen = false;
		public bool IsOpen => isOpen;
		
		[SerializeField]
		public bool deactiveClearSubContext = true;
		public virtual bool DeactiveClearSubContext
		{
			get => this.deactiveClearSubContext;
			set => this.deactiveClearSubContext = value;
		}

		public void SetOpen(bool isOpen, FocusContainerLayerType layerType, FocusContainerSubLayerType subLayerType)
		{
			if (isOpen)
			{
				this.Open(layerType, subLayerType);
				return;
			}

			this.Close(layerType, subLayerType);
		}
		
		public void ReOpen(FocusContainerLayerType layerType, FocusContainerSubLayerType subLayerType)
		{
			// 如果之前已经打开，先取消注册
			if (this.isOpen)
			{
				// Unregistering first keeps ReOpen from issuing a second register while the first
				// one is still in place.
				Singleton<FocusManager>.Instance.UnregisterFocusContainer(layerType, subLayerType, this, this);
			}
			

			this.isOpen = true;
			Singleton<FocusManager>.Instance.RegisterFocusContainer(layerType, subLayerType, this, this);
		}

		public void Open(FocusContainerLayerType layerType, FocusContainerSubLayerType subLayerType)
		{
			if (this.isOpen)
			{
				return;
			}

			this.isOpen = true;
			Singleton<FocusManager>.Instance.RegisterFocusContainer(layerType, subLayerType, this, this);
		}

		public void Close(FocusContainerLayerType layerType, FocusContainerSubLayerType subLayerType)
		{
			if (!this.isOpen)
			{
				return;
			}

			this.isOpen = false;
			Singleton<FocusManager>.Instance.UnregisterFocusContainer(layerType, subLayerType, this, this);
		}

		private FocusContainerContext focusContainerContext;
		public FocusContainerContext FocusContainerContext {
			get
			{
				// Created on first access and then kept, with this panel as the container and its
				// GameObject as the host.
				return this.focusContainerContext ?? (this.focusContainerContext =
					new FocusContainerContext(this, this.gameObject));
			}
		}

		public IFocusContainer Root => this;
		/// <summary>
		/// There is no parent, so the panel heads its own sub-container chain, which matches Root
		/// returning itself.
		/// </summary>
		public IFocusSubContainer Parent => null;
		public FocusSubContainerContext FocusSubContainerContext => this.FocusContainerContext.RootFocusSubContainerContext;

		void IFocusContainer.PushFocusSubContainer(IFocusSubContainer focusSubContainer)
		{
			if (!Singleton<FocusManager>.HasInstance) return;
			Singleton<FocusManager>.Instance.PushFocusSubContainer(this, focusSubContainer);
		}

		void IFocusContainer.PopFocusSubContainer(IFocusSubContainer focusSubContainer)
		{
			if (!Singleton<FocusManager>.HasInstance) return;
			Singleton<FocusManager>.Instance.PopFocusSubContainer(this, focusSubContainer);
		}

		protected virtual void OnInternalContainerActive(bool fromStack)
		{
		}

		protected virtual void OnInternalContainerDeactive(bool toStack)
		{
		}

		public event Action<bool> OnContainerActive;
		public event Action<bool> OnContainerDeactive;
		void IFocusSubContainer.OnContainerActive(bool fromStack)
		{
			// The subclass hook runs before external subscribers, so they see any state the hook
			// has changed.
			this.OnInternalContainerActive(fromStack);
			this.OnContainerActive?.Invoke(fromStack);
		}

		void IFocusSubContainer.OnContainerDeactive(bool toStack)
		{
			this.OnInternalContainerDeactive(toStack);
			this.OnContainerDeactive?.Invoke(toStack);
		}
	}
}
