/*
 * Serializable id and value pair for one extended property, as written by ExtendedProperty.Save
 * and read by Load.
 */
using System;

namespace ProjectSchoolNs.CharacterNs.PropertyNs
{
	[Serializable]
	public struct ExtendedPropertyItem_PO
	{
		public long Id;
		public float Value;

		public ExtendedPropertyItem_PO(long id, float value)
		{
			Id = id;
			Value = value;
		}
	}

}
