/*
 * Defines pooled event arguments for facility changes, each carrying a facility instance id.
 * FacilityEA<T> keeps a static pool per concrete type. Its Get(long) takes an instance and stamps
 * the id, subclass Get overloads call it and then fill their own fields, and Recycle returns the
 * instance, whose OnRecycle clears the id.
 */
using System;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;
using UnityEngine;

namespace ProjectSchoolNs.EventNs
{
    [Serializable]
    public abstract class FacilityEA : IEventArgs, IEventCatego
    {
        public long FailityInstanceId;
    }

    [Serializable]
    public abstract class FacilityEA<T> : FacilityEA where T : FacilityEA<T>,
        new()
    {
        private static readonly ObjectPool<T> pool = new ObjectPool<T>(
            () => new T(),
            null,
            t => t.OnRecycle()
        );

        public static T Get(long instanceId)
        {
            var facilityEa = pool.TakeOne();

            facilityEa.FailityInstanceId = instanceId;

            return facilityEa;
        }

        public void Recycle()
        {
            pool.Recycle((T)this);
        }

        /// <summary>
        /// Runs when the pool takes the instance back. An override that does not call base leaves
        /// FailityInstanceId set.
        /// </summary>
        protected virtual void OnRecycle()
        {
            FailityInstanceId = default;
        }
    }

    [Serializable]
    public class FacilityDetailChangedEA : FacilityEA<FacilityDetailChangedEA>
    {
    }

    [Serializable]
    public class FacilityOperationProgressChangedEA : FacilityEA<FacilityOperationProgressChangedEA>
    {
        public Vector2Int LastOperationProgress;
        public Vector2Int NewOperationProgress;

        public static FacilityOperationProgressChangedEA Get(long instanceId, Vector2Int lastOperationProgress, Vector2Int newOperationProgress)
        {
            // Calls the inherited Get(long) first, so the id is set before the two progress values
            // are written.
            var operationProgressChangedEa = Get(instanceId);

            operationProgressChangedEa.LastOperationProgress = lastOperationProgress;
            operationProgressChangedEa.NewOperationProgress = newOperationProgress;

            return operationProgressChangedEa;
        }
    }

    [Serializable]
    public class OnFacilityStateChangedEA : FacilityEA<OnFacilityStateChangedEA>
    {
        public bool IsOpen;

        public static OnFacilityStateChangedEA Get(long instanceId, bool isOpen)
        {
            var ea = Get(instanceId);

            ea.IsOpen = isOpen;

            return ea;
        }
    }

    [Serializable]
    public class FacilityProblemChangedEA : FacilityEA<FacilityProblemChangedEA>
    {
    }
}
