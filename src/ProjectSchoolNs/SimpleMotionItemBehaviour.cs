/*
 * Drifts a game item at a constant velocity picked once in Init, uniformly per axis between
 * velocityMin and velocityMax, and removes it after duration seconds of visible time.
 */
using System;
using FrameworkNs;
using Zennerix.GameItemSystem;
using ProjectSchoolNs.GameItemNs;
using UnityEngine;
using UnityEngine.Jobs;

namespace ProjectSchoolNs
{
    public class SimpleMotionItemBehaviour : GameItemBehaviour,IUpdatable
    {
        
        public Vector3 velocityMin;
        public Vector3 velocityMax;
        public float duration;

        private Vector3 velocity;
        private float life;

        public override void Init(GameItemInstance item)
        {
            base.Init(item);
            Singleton<UpdatableManager>.Instance.Register(this);
            item.ignfloorCull = true;
            velocity = new Vector3(UnityEngine.Random.Range(velocityMin.x, velocityMax.x),UnityEngine.Random.Range(velocityMin.y, velocityMax.y),UnityEngine.Random.Range(velocityMin.z, velocityMax.z));
        }

        public override void OnDestory()
        {
            Singleton<UpdatableManager>.Instance.Unregister(this);
        }

        void IUpdatable.OnUpdate( float dt)
        {
            // Paused or zero-length frames neither age nor move the item, and hidden frames do not
            // count toward duration.
            if (dt <= 0)
            {
                return;
            }

            if (item.isVisable == false)
            {
                return;
            }
            
            life += dt;

            if (life >= duration)
            {
                Module<GameItemModule>.Instance.RemoveGameItem(item);
                return;
            }

            // With velocity (0,1,0) and duration 2 the item rises 2 units before removal.
            item.position += velocity*dt;
        }
    }
}
