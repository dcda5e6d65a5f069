/*
 * Plays a position tween from a source object's position to targetTrans's position. Set clones the
 * source under this object, and this object is kept afterwards. SetNoInstance moves the real
 * source under this object and destroys this object, source included, when the tween reaches its
 * end.
 */
using Zennerix;
using System.Linq;
using FrameworkNs;
using FrameworkNs.PoolNs;
using UnityEngine;
using UnityExtensions;
using UnityExtensions.Tween;

namespace ProjectSchoolNs
{
    public class FlyToTarget : MonoBehaviour
    {
        
        [SerializeField] TweenPlayer tweenPlayer;
        [SerializeField] Transform targetTrans;

        public Transform TargetTrans

        {
            get => targetTrans;
            set => targetTrans = value;
        }

        void Set( Vector3 source, Vector3 desc, GameObject sourceGo)
        {
            if (sourceGo == null)
            {
                return;
            }

            // The clone is parented here, so the original source stays where it was.
            GameObject newObject = GameObject.Instantiate(sourceGo, this.transform);
            
            TweenTransformPosition animation = this.tweenPlayer.GetAnimation<TweenTransformPosition>();
            animation.from = source;
            animation.to = desc;

            // Sampling at time 0 puts the tween at its from value before it plays forward.
            tweenPlayer.Sample(0);
            tweenPlayer.SetForwardDirectionAndEnabled();
            if (!newObject.activeSelf)
            {
                newObject.SetActive(true);
            }
        }
        void SetNoInstance( Vector3 source, Vector3 desc, GameObject sourceGo)
        {
            if (sourceGo == null)
            {
                return;
            }

            GameObject newObject = sourceGo;
            sourceGo.transform.SetParent(this.transform);
            
            TweenTransformPosition animation = this.tweenPlayer.GetAnimation<TweenTransformPosition>();
            animation.from = source;
            animation.to = desc;

            tweenPlayer.Sample(0);
            tweenPlayer.SetForwardDirectionAndEnabled();
            // Removing before adding keeps repeated calls from registering DestroyCurrent twice.
            tweenPlayer._onForwardArrived.RemoveListener(DestroyCurrent);
            tweenPlayer._onForwardArrived.AddListener(DestroyCurrent);
            
            
            if (!newObject.activeSelf)
            {
                newObject.SetActive(true);
            }
        }

        void DestroyCurrent()
        {
            // Children go with it, including a reparented source.
            Destroy(this.gameObject);
        }

        public void SetNoInstance(GameObject sourceGo)
        {
            // Both positions are read once here, so later movement of the source or target does
            // not change the tween.
            SetNoInstance(sourceGo.transform.position, this.targetTrans.transform.position, sourceGo);
        }
        
        public void Set( GameObject sourceGo)
        {
            Set(sourceGo.transform.position, this.targetTrans.transform.position, sourceGo);
        }
    }
}
