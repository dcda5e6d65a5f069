/*
 * Defines empty handlers for many Unity messages, and each one reports itself through
 * LogStackTrace. LogStackTrace writes an error-level log with the message name, any arguments and
 * the current stack trace, but only when that name is in monitorMethods. Defining these handlers
 * makes Unity call them, so the component also takes part in the per-frame, rendering, physics,
 * input and audio callbacks even when they are not logged.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using System;
    using UnityEngine;

    public class MonoCycleMonitor : MonoBehaviour
    {
        /// <summary>
        /// Message names to log, compared exactly with the handler's member name. By default only
        /// these four are logged; Start, Update and the others stay silent unless added in the
        /// Inspector.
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

        private void Reset()
        {
            LogStackTrace();
        }

        /// <summary>
        /// When listed in monitorMethods, Update, FixedUpdate, LateUpdate and OnGUI log on every
        /// call, and OnGUI can run several times per frame.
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

        /// <summary>
        /// Handlers with parameters pass the name explicitly. Otherwise the first positional
        /// argument would bind to the name parameter instead of objs.
        /// </summary>
        private void OnAnimatorIK(int layerIndex)
        {
            LogStackTrace(nameof(OnAnimatorIK), layerIndex);
        }

        private void OnAnimatorMove()
        {
            LogStackTrace();
        }

        /// <summary>
        /// Because this message exists, the camera routes its image through it. The Blit copies
        /// source into destination so the picture passes through unchanged.
        /// </summary>
        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            LogStackTrace(nameof(OnRenderImage), source, destination);
            Graphics.Blit(source, destination);
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            LogStackTrace(nameof(OnApplicationFocus), hasFocus);
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            LogStackTrace(nameof(OnApplicationPause), pauseStatus);
        }

        private void OnApplicationQuit()
        {
            LogStackTrace();
        }

        /// <summary>
        /// Unity calls this on the audio thread. The buffer is left as it is, so the audio passes
        /// through.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels)
        {
            LogStackTrace(nameof(OnAudioFilterRead), data, channels);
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
            LogStackTrace(nameof(OnCollisionEnter), other);
        }

        private void OnCollisionEnter2D(Collision2D other)
        {
            LogStackTrace(nameof(OnCollisionEnter2D), other);
        }

        private void OnCollisionExit(Collision other)
        {
            LogStackTrace(nameof(OnCollisionExit), other);
        }

        private void OnCollisionExit2D(Collision2D other)
        {
            LogStackTrace(nameof(OnCollisionExit2D), other);
        }

        private void OnCollisionStay(Collision other)
        {
            LogStackTrace(nameof(OnCollisionStay), other);
        }

        private void OnCollisionStay2D(Collision2D other)
        {
            LogStackTrace(nameof(OnCollisionStay2D), other);
        }

        private void OnConnectedToServer()
        {
            LogStackTrace();
        }

        private void OnControllerColliderHit(ControllerColliderHit hit)
        {
            LogStackTrace(nameof(OnControllerColliderHit), hit);
        }

        private void OnDidApplyAnimationProperties()
        {
            LogStackTrace();
        }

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
            LogStackTrace(nameof(OnJointBreak), breakForce);
        }

        private void OnJointBreak2D(Joint2D brokenJoint)
        {
            LogStackTrace(nameof(OnJointBreak2D), brokenJoint);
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
            LogStackTrace(nameof(OnParticleCollision), other);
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
            LogStackTrace(nameof(OnTriggerEnter), other);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            LogStackTrace(nameof(OnTriggerEnter2D), other);
        }

        private void OnTriggerExit(Collider other)
        {
            LogStackTrace(nameof(OnTriggerExit), other);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            LogStackTrace(nameof(OnTriggerExit2D), other);
        }

        private void OnTriggerStay(Collider other)
        {
            LogStackTrace(nameof(OnTriggerStay), other);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            LogStackTrace(nameof(OnTriggerStay2D), other);
        }

        /// <summary>
        /// Called in the editor when the component is loaded or its Inspector values change.
        /// </summary>
        private void OnValidate()
        {
            LogStackTrace();
        }

        private void OnWillRenderObject()
        {
            LogStackTrace();
        }

        /// <summary>
        /// The caller's member name fills name automatically. Only names found in monitorMethods
        /// get past the filter.
        /// </summary>
        private void LogStackTrace([System.Runtime.CompilerServices.CallerMemberName] string name = "", params object[] objs)
        {
            var find = false;
            // There is no break; the loop only records whether any entry matches.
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

            // Captured after the filter, so unlisted messages cost only the name comparison.
            var stackTrace = Environment.StackTrace;

            // A call with no extra arguments passes an empty array. This branch then runs with an
            // empty joined part, and argument values are separated by carriage returns.
            if (objs != null)
            {
                Debug.LogError($"{name}-{string.Join("\r", objs)}: {stackTrace}");
            }
            else
            {
                Debug.LogError($"{name}: {stackTrace}");
            }
        }
    }
}
