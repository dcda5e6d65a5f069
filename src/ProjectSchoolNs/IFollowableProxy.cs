/*
 * Supplies a position and a visibility flag for something being followed.
 */
using UnityEngine;

namespace ProjectSchoolNs
{
    public interface IFollowableProxy
    {
        Vector3 GetPosition();
        bool Visible { get; }
    }
}
