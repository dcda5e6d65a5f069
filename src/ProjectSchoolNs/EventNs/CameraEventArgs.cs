/*
 * Defines pooled event arguments for camera events. Each concrete subclass names itself as T, so
 * CameraEA<T> gives every subclass its own static pool: Get hands out an instance and Recycle
 * gives it back.
 */
using System;
using FrameworkNs.EventNs;
using FrameworkNs.PoolNs;

namespace ProjectSchoolNs.EventNs
{
    [Serializable]
    public abstract class CameraEA : IEventArgs, IEventCatego
    {
    }

    [Serializable]
    public abstract class CameraEA<T> : CameraEA where T : CameraEA<T>, new()
    {
        /// <summary>
        /// There is one pool per closed generic type. New instances come from the parameterless
        /// constructor, and OnRecycle runs when an instance is returned.
        /// </summary>
        private static readonly ObjectPool<T> pool = new ObjectPool<T>(
            () => new T(),
            null,
            t => t.OnRecycle()
        );

        public static T Get()
        {
            return pool.TakeOne();
        }

        public void Recycle()
        {
            pool.Recycle((T)this);
        }

        protected virtual void OnRecycle()
        {
        }
    }

    [Serializable]
    public class CameraRotateEA : CameraEA<CameraRotateEA>
    {
    }

    [Serializable]
    public class CameraMoveEA : CameraEA<CameraMoveEA>
    {
    }
    
    [Serializable]
    public class CameraZoomChangedEA:CameraEA<CameraZoomChangedEA>
    {
        public int PreZoom;
        public int CurZoom;
      
        /// <summary>
        /// This overload writes both fields, so values left from an earlier use of a recycled
        /// instance are replaced.
        /// </summary>
        public static CameraZoomChangedEA Get(int preZoom, int curZoom)
        {
            var ea = Get();
            ea.PreZoom = preZoom;
            ea.CurZoom = curZoom;
            return ea;
        }
    }
}
