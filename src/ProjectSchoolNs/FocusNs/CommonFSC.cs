/*
 * Exposes the sub-container's register-on-activation switch as an inspector field, which is off by
 * default.
 */
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
	[AddComponentMenu("FSC/CommonFSC")]
	public class CommonFSC : FocusSubContainer
	{
		[SerializeField]
		protected bool registerSubContainerOnActivation = false;

		protected override bool RegisterSubContainerOnActivation => registerSubContainerOnActivation;
	}
}
