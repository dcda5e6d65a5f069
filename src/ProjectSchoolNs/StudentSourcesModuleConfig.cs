/*
 * Asset holding the student source config list, which StudentSourcesModule reads on load and
 * indexes by id.
 */
using FrameworkNs.ConfigNs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
	[CreateAssetMenu(fileName = "StudentSourcesModuleConfig", menuName = "DataTable/Misc/StudentSourcesModuleConfig")]
	public class StudentSourcesModuleConfig : ScriptableObject, IBeforeBuildConfig
	{
		public List<StudentSourceConfigV2> StudentSourceConfigs;
	}
}
