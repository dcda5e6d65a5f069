/*
 * Bit flags for vehicle path node roles. Default is 0 with no bits set, and a single node may
 * combine several roles.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs
{
    [Flags]
    public enum VehiclePathNodeUsage
    {
        Default = 0,
        TeacherSpawn = 1 << 0,
        TeacherPark = 1 << 1,
        SchoolGate = 1 << 2,
        BusSpawn = 1 << 3,
        BusPark = 1 << 4,
    }
}
