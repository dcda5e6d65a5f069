/*
 * Declares an empty marker attribute that may be placed on fields, properties and parameters.
 */
using System;

namespace ProjectSchoolNs.CertificateNs
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
	public class CertificateSelectorAttribute : Attribute
	{
		public CertificateSelectorAttribute() { }
	}
}
