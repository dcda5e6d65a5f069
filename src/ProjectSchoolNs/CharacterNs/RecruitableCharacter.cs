/*
 * Pairs a candidate Character with its market data: students carry a price, and staff carry a
 * marketIndex that stays -1 until it is set.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.CertificateNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;
using UnityEngine.U2D;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class RecruitableCharacter
    {
        public Character Character;
        public CurrencyPacket price;
        public int marketIndex = -1;

        public RecruitableCharacter(Character character)
        {
            Character = character;
        }
    }
}
