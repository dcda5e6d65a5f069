/*
 * Wraps text with a serialized prefix and suffix, skipping either one when it is null or empty;
 * inserting at the builder's current length appends the suffix after any prefix has been inserted.
 */
using System.Text;
using FrameworkNs.LocalizationNs;
using UnityEngine;

namespace ProjectSchoolNs.FrameworkExNs
{
	[System.Serializable]
	public class TextPostProcess : ITextPostProcess
	{
		public int Priority => -1;
		
		[SerializeField]
		private string textBefore = "";
		[SerializeField]
		private string textAfter = "";
		public void Process(StringBuilder stringBuilder)
		{
			if(!string.IsNullOrEmpty(textBefore))
			{
				stringBuilder.Insert(0, textBefore);
			}
			if(!string.IsNullOrEmpty(textAfter))
			{
				stringBuilder.Insert(stringBuilder.Length, textAfter);
			}
		}
	}
}
