/*
 * Defines something the camera can follow through GetPosition. Its default Focus method switches
 * the map floor, then moves the main camera to the target and makes it follow. Three agents adapt
 * a fixed Vector3, a Transform or a Func<Vector3> to the interface, and each one's IsUIPos
 * replaces the default of false.
 */
using System;
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs
{
    public interface I_FollowableTarget
    {
        Vector3 GetPosition();

        public void Focus(float speed = 0.1f)
        {
            var position = default(Vector3);
            // A GetPosition that throws is logged, and Focus stops before touching the floor or
            // the camera.
            try
            {
                position = GetPosition();
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                return;
            }
            
            // Dividing the height by 2.5 and rounding to an int picks the floor: y = 5.1 gives
            // 2.04, so floor 2. RoundToInt rounds halves to even, so y = 6.25 also gives floor 2.
            var floor = Mathf.RoundToInt(position.y / 2.5f);

            Module<MapModule>.Instance.FloorViewSubModule.SetCurrentFloor(floor);

            Module<CameraModule>.Instance.MainControl.MoveTo(position, true, speed);
            Module<CameraModule>.Instance.MainControl.Follow(this);
        }

        bool IsUIPos => false;
    }

    public class Vector3Agent : I_FollowableTarget
    {
        public Vector3 pos;
        public bool uiPos;
        public Vector3 GetPosition() => pos;

        public Vector3Agent(Vector3 pos)
        {
            this.pos = pos;
        }

        public Vector3Agent(Vector3 pos, bool isUIPos)
        {
            this.pos = pos;
            uiPos = isUIPos;
        }

        public bool IsUIPos => uiPos;
    }

    /// <summary>
    /// 代理目标点为Transform
    /// </summary>
    public class TransformAgent : I_FollowableTarget
    {
        public Transform Transform;
        public bool uiPos;
        /// <summary>
        /// Unity's null check also catches a destroyed Transform, which then reports a fixed
        /// far-off point instead of throwing.
        /// </summary>
        public Vector3 GetPosition() => Transform != null? Transform.position : new Vector3(-10000, -10000, -10000);

        public TransformAgent(Transform pos)
        {
            this.Transform = pos;
        }
        
        public TransformAgent(Transform pos, bool isUIPos)
        {
            this.Transform = pos;
            this.uiPos = isUIPos;
        }

        public bool IsUIPos => uiPos;
    }

    public class FuncAgent : I_FollowableTarget
    {
        public Func<Vector3> GetPos;
        public bool uiPos;
        /// <summary>
        /// A missing delegate yields Vector3.zero.
        /// </summary>
        public Vector3 GetPosition() => GetPos == null ? Vector3.zero : GetPos();

        public FuncAgent(Func<Vector3> pos)
        {
            this.GetPos = pos;
        }

        public FuncAgent(Func<Vector3> pos, bool isUIPos)
        {
            this.GetPos = pos;
            this.uiPos = isUIPos;
        }

        public bool IsUIPos => uiPos;
    }
}
