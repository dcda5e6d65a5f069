/*
 * Builds CrossLevelNavigateOptions once, on first access, from the serialized settings and this
 * GameObject's IFocusSubContainer; later changes to the settings aren't picked up.
 */
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
	public sealed class CrossLevelNavigateOptionsHolder : MonoBehaviour, ICrossLevelNavigateOptionsHolder
	{
		[SerializeField]
		private CrossLevelNavigation crossLevelNavigation;
		private CrossLevelNavigateOptions crossLevelNavigateOptions;
		public CrossLevelNavigateOptions CrossLevelNavigateOptions =>
			this.crossLevelNavigateOptions ??= new CrossLevelNavigateOptions(this.GetComponent<IFocusSubContainer>(),
				crossLevelNavigation);
	}
}
