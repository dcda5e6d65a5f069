/*
 * Class-only attribute with an optional Name that starts as null; reflection code can read it to
 * find marked classes and label them.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.GameItemNs;
using ProjectSchoolNs.SchoolNs;
using UnityEngine;

namespace ProjectSchoolNs.GameToolsNs {
	[AttributeUsage(AttributeTargets.Class)]
	public class ShowInGameToolsPanelAttribute : Attribute {
		public string Name { get; set; }

		public ShowInGameToolsPanelAttribute() {
			Name = null;
		}
	}
}
