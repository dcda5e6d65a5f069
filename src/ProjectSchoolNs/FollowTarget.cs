/*
 * Moves and turns this object toward a target every frame, in edit mode as well, until it is
 * within arriveDistance.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 让物体向另一个物体方向平滑移动和旋转
    /// </summary>
    [ExecuteInEditMode]
    public class FollowTarget : MonoBehaviour
    {
        public Transform target;

        public float rotateSpeed;
        public float followSpeed;

        [FormerlySerializedAs("arriveRatio")]
        public float arriveDistance;

        private void Update()
        {
            if (target && Vector3.Distance(transform.position, target.position) > arriveDistance)
            {
                // The object moves along its current forward axis rather than straight at the
                // target, so the path curves while the line below turns it. With rotateSpeed 0 the
                // object never turns.
                transform.position += (transform.forward * followSpeed * Time.deltaTime);
                transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(target.position - transform.position, Vector3.up), Time.deltaTime * rotateSpeed);
            }
        }
    }
}
