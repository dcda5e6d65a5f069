namespace ProjectSchoolNs.UtilitiesNs
{
    using System;
    using UnityEngine;

    /// <summary>
    /// Debug component that logs the name and stack trace of Unity messages whose names appear in
    /// monitorMethods.
    /// </summary>
    public class MonoCycleMonitor : MonoBehaviour
    {
        /// <summary>
        /// Exact, case-sensitive method names. This field is serialized, so the list set in the
        /// inspector replaces these defaults on existing instances.
        /// </summary>
        [SerializeField]
        private string[] monitorMethods = new string[]
        {
            "Awake","OnEnable","OnDisable","OnDestroy",
        };

        private void Awake()
        {
            LogStackTrace();
        }

        private void Start()
        {
            LogStackTrace();
        }

        private void OnEnable()
        {
            LogStackTrace();
        }

        private void OnDisable()
        {
            LogStackTrace();
        }

        private void OnDestroy()
        {
            LogStackTrace();
        }

        /// <summary>
        /// Reset is called by the editor only, when the component is added or reset.
        /// </summary>
        private void Reset()
        {
            LogStackTrace();
        }

        /// <summary>
        /// Unity calls Update, LateUpdate, FixedUpdate and OnGUI on every frame or step because
        /// these methods are defined, even when their names are not listed.
        /// </summary>
        private void Update()
        {
            LogStackTrace();
        }

        private void FixedUpdate()
        {
            LogStackTrace();
        }

        private void LateUpdate()
        {
            LogStackTrace();
        }

        private void OnGUI()
        {
            LogStackTrace();
        }

        private void OnAnimatorIK(int layerIndex)
        {
            LogStackTrace(default, layerIndex);
        }

        private void OnAnimatorMove()
        {
            LogStackTrace();
        }

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            LogStackTrace(default, source, destination);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            LogStackTrace(default, hasFocus);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            LogStackTrace(default, pauseStatus);
        }

        private void OnApplicationQuit()
        {
            LogStackTrace();
        }

        /// <summary>
        /// Unity calls this on the audio thread, so anything it logs arrives from off the main
        /// thread.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels)
        {
            LogStackTrace(default, data, channels);
        }

        private void OnBecameInvisible()
        {
            LogStackTrace();
        }

        private void OnBecameVisible()
        {
            LogStackTrace();
        }

        private void OnBeforeTransformParentChanged()
        {
            LogStackTrace();
        }

        private void OnCanvasGroupChanged()
        {
            LogStackTrace();
        }

        private void OnCanvasHierarchyChanged()
        {
            LogStackTrace();
        }

        private void OnCollisionEnter(Collision other)
        {
            LogStackTrace(default, other);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            LogStackTrace(default, other);
        }

        private void OnCollisionExit(Collision other)
        {
            LogStackTrace(default, other);
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            LogStackTrace(default, other);
        }

        private void OnCollisionStay(Collision other)
        {
            LogStackTrace(default, other);
        }

        private void OnCollisionStay2D(Collision2D other)
        {
            LogStackTrace(default, other);
        }

        private void OnConnectedToServer()
        {
            LogStackTrace();
        }

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            LogStackTrace(default, hit);
        }

        private void OnDidApplyAnimationProperties()
        {
            LogStackTrace();
        }

        /// <summary>
        /// Gizmo and OnValidate messages come from the editor only.
        /// </summary>
        private void OnDrawGizmos()
        {
            LogStackTrace();
        }

        private void OnDrawGizmosSelected()
        {
            LogStackTrace();
        }

        private void OnJointBreak(float breakForce)
        {
            LogStackTrace(default, breakForce);
        }

        private void OnJointBreak2D(Joint2D brokenJoint)
        {
            LogStackTrace(default, brokenJoint);
        }

        private void OnMouseDown()
        {
            LogStackTrace();
        }

        private void OnMouseDrag()
        {
            LogStackTrace();
        }

        private void OnMouseEnter()
        {
            LogStackTrace();
        }

        private void OnMouseExit()
        {
            LogStackTrace();
        }

        private void OnMouseOver()
        {
            LogStackTrace();
        }

        private void OnMouseUp()
        {
            LogStackTrace();
        }

        private void OnMouseUpAsButton()
        {
            LogStackTrace();
        }

        private void OnParticleCollision(GameObject other)
        {
            LogStackTrace(default, other);
        }

        private void OnParticleSystemStopped()
        {
            LogStackTrace();
        }

        private void OnParticleTrigger()
        {
            LogStackTrace();
        }

        private void OnParticleUpdateJobScheduled()
        {
            LogStackTrace();
        }

        private void OnPostRender()
        {
            LogStackTrace();
        }

        private void OnPreCull()
        {
            LogStackTrace();
        }

        private void OnPreRender()
        {
            LogStackTrace();
        }

        private void OnRectTransformDimensionsChange()
        {
            LogStackTrace();
        }

        private void OnRenderObject()
        {
            LogStackTrace();
        }

        private void OnServerInitialized()
        {
            LogStackTrace();
        }

        private void OnTransformChildrenChanged()
        {
            LogStackTrace();
        }

        private void OnTransformParentChanged()
        {
            LogStackTrace();
        }

        private void OnTriggerEnter(Collider other)
        {
            LogStackTrace(default, other);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            LogStackTrace(default, other);
        }

        private void OnTriggerExit(Collider other)
        {
            LogStackTrace(default, other);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            LogStackTrace(default, other);
        }

        private void OnTriggerStay(Collider other)
        {
            LogStackTrace(default, other);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            LogStackTrace(default, other);
        }

        private void OnValidate()
        {
            LogStackTrace();
        }

        private void OnWillRenderObject()
        {
            LogStackTrace();
        }

        /// <summary>
        /// CallerMemberName supplies the calling method's name only when no name is passed.
        /// </summary>
        private void LogStackTrace([System.Runtime.CompilerServices.CallerMemberName] string name = "", params object[] objs)
        {
            var find = false;
            for (int i = 0; i < monitorMethods.Length; i++)
            {
                if (monitorMethods[i] == name)
                {
                    find = true;
                }
            }
            if (!find)
            {
                return;
            }

            // The trace also includes this method's own frame.
            var stackTrace = Environment.StackTrace;

            // When no extra arguments are given, params passes an empty array rather than null.
            // This branch then still runs, producing for example "Awake-: <trace>".
            if (objs != null)
            {
                // Errors are used so the entries stand out among other log output.
                Debug.LogError($"{name}-{string.Join("\r", objs)}: {stackTrace}");
            }
            else
            {
                Debug.LogError($"{name}: {stackTrace}");
            }
        }
    }
}
