/*
 * Archive record stored under "Character.Student", holding a Student_PO, a list of graduate
 * appearances and an array of integer pairs named majorCompleteData.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.Serializtion;
using Zennerix;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.TimeNs;
using Sirenix.OdinInspector;
using UnityEngine;
using XNode;

namespace ProjectSchoolNs.CharacterNs
{
	[System.Serializable]
	[ArchiveDataIdentity("Character.Student")]
	public class StudentSubModuleArchiveData : ArchiveData
	{
		public Student_PO Student;
		public List<Appearance> GraduateAppearanceList;
		public SerializableTuple<int, int>[] majorCompleteData;
	}
}
