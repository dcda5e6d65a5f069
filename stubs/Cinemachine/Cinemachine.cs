// Stand-in for the Cinemachine add-on: virtual cameras (following their Follow/LookAt targets), FreeLook axes, target groups, and the brain that moves the real camera to the live one.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    public static class CinemachineCore
    {
        public delegate float AxisInputDelegate(string axisName);

        /// <summary>Where the axes read their input; the game may replace it.</summary>
        public static AxisInputDelegate GetInputAxis = Input.GetAxis;

        internal static readonly List<CinemachineVirtualCameraBase> Cameras = new List<CinemachineVirtualCameraBase>();
    }

    /// <summary>An input axis: its value moves at m_MaxSpeed per second times the input.</summary>
    [Serializable]
    public struct AxisState
    {
        public interface IInputAxisProvider
        {
            float GetAxisValue(int axis);
        }

        public float Value;
        public float m_MaxSpeed;
        public string m_InputAxisName;
        public float m_InputAxisValue;
        public float m_MinValue;
        public float m_MaxValue;
        public bool m_Wrap;

        public AxisState(float minValue, float maxValue, bool wrap, float maxSpeed, string name)
        {
            Value = 0f; m_MinValue = minValue; m_MaxValue = maxValue; m_Wrap = wrap; m_MaxSpeed = maxSpeed; m_InputAxisName = name; m_InputAxisValue = 0f;
        }

        public bool Update(float deltaTime)
        {
            float before = Value;
            Value += m_InputAxisValue * m_MaxSpeed * deltaTime;
            if (m_MaxValue > m_MinValue)
            {
                float range = m_MaxValue - m_MinValue;
                if (m_Wrap) { while (Value > m_MaxValue) Value -= range; while (Value < m_MinValue) Value += range; }
                else Value = Mathf.Clamp(Value, m_MinValue, m_MaxValue);
            }
            return Value != before;
        }
    }

    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public int m_Priority = 10;
        public Transform m_Follow;
        public Transform m_LookAt;

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public virtual Transform Follow { get => m_Follow; set => m_Follow = value; }
        public virtual Transform LookAt { get => m_LookAt; set => m_LookAt = value; }

        protected virtual void OnEnable() { if (!CinemachineCore.Cameras.Contains(this)) CinemachineCore.Cameras.Add(this); }
        protected virtual void OnDisable() { CinemachineCore.Cameras.Remove(this); }

        /// <summary>Moves this camera for the frame: by default to its Follow target, turned to its LookAt target.</summary>
        public virtual void UpdateCameraState(float deltaTime)
        {
            if (Follow != null) transform.position = Follow.position;
            if (LookAt != null && LookAt.position != transform.position) transform.rotation = Quaternion.LookRotation(LookAt.position - transform.position);
        }
    }

    /// <summary>A camera orbiting its Follow target: m_XAxis is the heading in degrees, m_YAxis (0..1) goes from below to above it.</summary>
    public class CinemachineFreeLook : CinemachineVirtualCameraBase
    {
        public AxisState m_XAxis = new AxisState(-180f, 180f, true, 300f, "Mouse X");
        public AxisState m_YAxis = new AxisState(0f, 1f, false, 2f, "Mouse Y") { Value = 0.5f };
        public float m_Radius = 5f;
        public float m_Height = 3f;

        public override void UpdateCameraState(float deltaTime)
        {
            var provider = GetComponent<AxisState.IInputAxisProvider>();
            m_XAxis.m_InputAxisValue = provider != null ? provider.GetAxisValue(0) : CinemachineCore.GetInputAxis(m_XAxis.m_InputAxisName);
            m_YAxis.m_InputAxisValue = provider != null ? provider.GetAxisValue(1) : CinemachineCore.GetInputAxis(m_YAxis.m_InputAxisName);
            m_XAxis.Update(deltaTime);
            m_YAxis.Update(deltaTime);
            if (Follow == null) return;
            var offset = Quaternion.Euler(0f, m_XAxis.Value, 0f) * new Vector3(0f, Mathf.Lerp(-m_Height, m_Height, m_YAxis.Value), -m_Radius);
            transform.position = Follow.position + offset;
            var target = LookAt != null ? LookAt : Follow;
            if (target.position != transform.position) transform.rotation = Quaternion.LookRotation(target.position - transform.position);
        }
    }

    /// <summary>A transform kept at the weighted centre of its members.</summary>
    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        public void AddMember(Transform t, float weight, float radius)
        {
            if (t == null || FindMember(t) >= 0) return;
            m_Targets = m_Targets.Append(new Target { target = t, weight = weight, radius = radius }).ToArray();
        }

        public void RemoveMember(Transform t) => m_Targets = m_Targets.Where(m => m.target != t).ToArray();

        public int FindMember(Transform t) => Array.FindIndex(m_Targets, m => m.target == t);

        void LateUpdate()
        {
            float total = 0f;
            var sum = Vector3.zero;
            foreach (var m in m_Targets)
                if (m.target != null && m.weight > 0f) { sum += m.target.position * m.weight; total += m.weight; }
            if (total > 0f) transform.position = sum / total;
        }
    }

    /// <summary>Puts the camera of its object where the live virtual camera (the enabled one of highest priority) is.</summary>
    public class CinemachineBrain : MonoBehaviour
    {
        CinemachineVirtualCameraBase Live => CinemachineCore.Cameras.Where(c => c != null && c.isActiveAndEnabled).OrderByDescending(c => c.Priority).FirstOrDefault();

        void LateUpdate()
        {
            var live = Live;
            if (live == null) return;
            live.UpdateCameraState(Time.deltaTime);
            transform.position = live.transform.position;
            transform.rotation = live.transform.rotation;
        }
    }
}

namespace Cinemachine
{
    /// <summary>A timeline track whose shots are bound to a CinemachineBrain (the shots themselves are not played).</summary>
    [UnityEngine.Timeline.TrackBindingType(typeof(CinemachineBrain))]
    public class CinemachineTrack : UnityEngine.Timeline.TrackAsset { }
}

namespace Cinemachine.Utility
{
    public static class UnityVectorExtensions
    {
        public static bool IsNaN(this Vector3 v) => float.IsNaN(v.x) || float.IsNaN(v.y) || float.IsNaN(v.z);
    }
}
