/*
 * Grid entry for a recruitable character; it counts as empty when no character is assigned.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
	public class RecruitableUIInfo
	{
		public bool IsEmpty => this.RecruitableCharacter == null;
		public bool IsLock;
		public RecruitableCharacter RecruitableCharacter;
	}
}
