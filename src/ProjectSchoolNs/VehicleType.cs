using UnityEngine;
using Zennerix.CharacterSystem;
namespace ProjectSchoolNs
{
    public enum VehicleType
    {
        None, // 任意类型
        Teacher, // 教师车辆
        Bus, // 班车车辆
        Passerby, // 路人车辆
    }
}
