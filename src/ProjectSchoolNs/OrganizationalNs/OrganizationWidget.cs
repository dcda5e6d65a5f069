/*
 * Base type for components attached to an organization, with a lifecycle that the owner drives.
 * Init binds the organization and calls OnInit; Start and End set and clear IsStarted around
 * OnStart and OnEnd; Update forwards to OnUpdate. Release calls OnRelease and then clears the
 * organization. By default the whole widget is written to and read from JSON with JsonUtility. The
 * generic subclass seals both hooks so that they go through a separate persistent object of type
 * TPO, and it reports NeedSaveData as true.
 */
namespace ProjectSchoolNs.OrganizationalNs
{

	using System;
	using System.Collections.Generic;
	using ProjectSchoolNs.UINs;
	using ProjectSchoolNs.WorldNs;
	using UnityEngine;

	/// <summary>
	/// 部门组件。
	/// 1. Init 2. Start
	/// 3. Save And Load 
	/// </summary>
	[Serializable]
	[I18nText]
	public abstract class OrganizationWidget
	{
		/// <summary>
		/// 在自己的Organization中
		/// </summary>
		public Organization organization
		{
			get;
			private set;
		}

		/// <summary>
		/// 函数对应的存档对象。
		/// </summary>
		public virtual bool NeedSaveData => false;

		[NonSerialized] protected bool IsStarted;

		public void Init(Organization organization)
		{
			this.organization = organization;
			OnInit();
		}

		public void Start()
		{
			// IsStarted is set before OnStart and cleared only after OnEnd, so overrides see it as
			// true inside both hooks.
			IsStarted = true;
			OnStart();
		}

		public void End()
		{
			OnEnd();
			IsStarted = false;
		}

		public void Update(float deltaTime)
		{
			OnUpdate(deltaTime);
		}

		public void Release()
		{
			// OnRelease runs while organization is still set; it is cleared only afterwards.
			OnRelease();
			organization = null;
			IsStarted = false;
		}

		protected virtual void OnInit()
		{
		}

		protected virtual void OnRelease()
		{
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnUpdate(float deltaTime)
		{
		}

		protected virtual void OnEnd()
		{
		}

		/// <summary>
		/// 读取组件保存的数据。
		/// 1. 存档读取
		/// </summary>
		/// <param name="widgetData"></param>
		public virtual void OnReadWidgetData(WidgetData widgetData)
		{
			// FromJsonOverwrite fills the fields of this existing instance instead of creating a
			// new one, so NonSerialized fields keep their current values.
			JsonUtility.FromJsonOverwrite(widgetData.Json, this);
		}

		/// <summary>
		/// 保留潜在数据类型
		/// </summary>
		/// <param name="widgetData"></param>
		public virtual void OnWriteWidgetData(ref WidgetData widgetData)
		{
			widgetData.Json = JsonUtility.ToJson(this);
		}

		/// <summary>
		/// 提供UI组件
		/// </summary>
		/// <param name="inspectorWidgetProviders"></param>
		public virtual void GetInspectorWidgetProviders(List<IInspectorWidgetProvider> inspectorWidgetProviders)
		{
		}
	}

	[Serializable]
	public abstract class OrganizationWidget<TPO> : OrganizationWidget where TPO : OrganizationWidgetPO
	{
		public sealed override bool NeedSaveData => true;

		/// <summary>
		/// <seealso cref="OrganizationWidget.OnReadWidgetData"/>的泛型
		/// </summary>
		/// <param name="persistentObject"></param>
		protected abstract void OnLoadPO(TPO persistentObject);

		/// <seealso cref="OrganizationWidget.OnWriteWidgetData"/>
		protected abstract void OnSavePO(out TPO persistentObject);


		public sealed override void OnWriteWidgetData(ref WidgetData widgetData)
		{
			OnSavePO(out var po);
			widgetData.Json = JsonUtility.ToJson(po);
		}

		public sealed override void OnReadWidgetData(WidgetData widgetData)
		{
			// A null or empty JSON leaves the widget unchanged, and OnLoadPO is not called.
			if (string.IsNullOrEmpty(widgetData.Json))
			{
				return;
			}

			// OnLoadPO receives a newly built TPO, not the widget itself, so each subclass copies
			// the values it needs.
			var po = JsonUtility.FromJson<TPO>(widgetData.Json);
			OnLoadPO(po);
		}
	}

	[Serializable]
	[PersistentObject]
	public class OrganizationWidgetPO
	{
		public int Version = 1;
	}
}
