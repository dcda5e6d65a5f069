/*
 * Marker attribute for excluding localization, with an optional condition string.
 */
using System;

namespace ProjectSchoolNs
{
	public class IgnoreI18nTextAttribute:Attribute
	{
		public string IsTrueCondition { get; set; }
		public IgnoreI18nTextAttribute()
		{
			
		}
	}
}
