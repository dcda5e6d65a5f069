/*
 * Value-type records passed to UI: a club level's unlock state and rewards, a club's detail with
 * its template organization and flags, and financial lines or group sums. Copying a record
 * duplicates its fields, but the lists and objects it references stay shared.
 */
using System.Collections.Generic;
using ProjectSchoolNs.ClubNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public struct ClubLevelElementContext
    {
        public int Level;
        public bool Unlock;
        public IReadOnlyList<GameEvent> Rewards;
        public ClubBase Club;
    }

    public struct ClubDetailUIContext
    {
        public Organization TemplatedOrganization;
        public ClubBase Club;
        public bool IsUnlock;
        public bool IsBuild; 
    }

    public struct FinancialData
    {
        public string Name;
        public Sprite Icon;
        public int Value;
    }
    
    public struct FinancialGroupData
    {
        public string Name;
        public int Sum;
    }
}
