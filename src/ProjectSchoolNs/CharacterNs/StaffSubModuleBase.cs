/*
 * Abstract character sub-module base that holds a staff CharacterGroup and a public count-change
 * callback; it adds no behaviour of its own.
 */
using System;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.ScheduleNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public abstract class StaffSubModuleBase: CharacterSubModule
    {
        public readonly CharacterGroup staffList = new CharacterGroup();

        public Action OnStaffCountChanged;
    }
}
