/*
 * Minimal camera controller that exposes its transform and camera, with start and end hooks.
 */
using Cinemachine;
using UnityEngine;

namespace ProjectSchoolNs.CameraNs
{
    public interface ICameraControl
    {
        Transform Transform { get; }
        
        Camera Camera { get; }
        
        void OnStart();
        
        void OnEnd();
    }
}
