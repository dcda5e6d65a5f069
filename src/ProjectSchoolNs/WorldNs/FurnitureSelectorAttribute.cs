/*
 * Empty marker attribute for fields, properties and parameters; carries no data.
 */
using System;

namespace ProjectSchoolNs.WorldNs
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
	public class FurnitureSelectorAttribute : Attribute
	{
	}
}
