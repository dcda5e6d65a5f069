/*
 * Attributes that mark types, fields, properties and parameters for localization handling.
 * I18nTextAttribute carries IsRoad, Description and IsTrueCondition as settable properties, and
 * the bool constructor sets IsRoad. PostI18nTextAttribute is a bare marker.
 */
using System;

namespace ProjectSchoolNs
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Parameter)]
	public class I18nTextAttribute : Attribute
	{
		public bool IsRoad { get; set; }
		/// <summary>
		/// 用在多字符串类型（表格内容本身会有多行，这里的必须还要是一对键值对）
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// 当结构体为true时自动生成数据，false则不生成
		/// </summary>
		public string IsTrueCondition { get; set; }
		public I18nTextAttribute() { }
		/// <summary>
		/// 默认多行的数据
		/// </summary>
		/// <param name="isRoad"></param>
		public I18nTextAttribute(bool isRoad)
		{
			IsRoad = isRoad;
		}

		public I18nTextAttribute(int type)
		{
		}
		/// <summary>
		/// 使用n18 的key
		/// </summary>
		/// <param name="useKey">使用的字段名对应的key</param>
		public I18nTextAttribute(string useKey)
		{
			
		}
	}

	/// <summary>
	/// No AttributeUsage is declared here, so the default targets apply.
	/// </summary>
	public class PostI18nTextAttribute : Attribute
	{
		public PostI18nTextAttribute()
		{
			
		}
	}
}
