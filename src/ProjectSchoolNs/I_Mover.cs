/*
 * Describes anything MoveModule can steer: its position, yaw, run and walk speeds, setters for
 * both, and a navmesh area mask that is -1 unless an implementer overrides it.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public interface I_Mover
    {
        string Name { get; }
        Vector3 Position { get; }
        float RotationY { get; }
        float GetRunSpeed();
        float GetWalkSpeed();
        void SetPosition(Vector3 pos);
        void SetRotation(float Rot);
        public int NavmeshAreaMask => -1;
    }
}
