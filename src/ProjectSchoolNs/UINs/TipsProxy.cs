/*
 * Turns delegates into an I_Tipsable, so any code can supply a tooltip for a GameObject without
 * its own component. The shorter SetCallback overloads fill the missing delegates with fallbacks:
 * tips always allowed, and Destroy for cleanup. Until SetCallback is called, Tipsable is false, so
 * a tooltip handler finds nothing to show here.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    //代理tips的获取
    public class TipsProxy : MonoBehaviour, I_Tipsable
    {
        private Func<bool> canTips;
        /// <summary>
        /// With no canTips delegate set, the proxy reports that it cannot show tips.
        /// </summary>
        bool I_Tipsable.Tipsable => this.canTips?.Invoke() ?? false;

        private Func<GameObject> getTipsData;
        private Action<GameObject> destoryTipsData;
        private static Func<bool> canTipsFallback => () => true;
        /// <summary>
        /// Method group for UnityEngine.Object.Destroy, so the tooltip object is destroyed when no
        /// custom cleanup is given.
        /// </summary>
        private static Action<GameObject> destoryTipsDataFallback => Destroy;

        public void SetCallback( Func<GameObject> getTipsData )
        {
            this.SetCallback(canTipsFallback, getTipsData, destoryTipsDataFallback);
        }

        public void SetCallback(Func<bool> canTips, Func<GameObject> getTipsData)
        {
            this.SetCallback(canTips, getTipsData, destoryTipsDataFallback);
        }

        /// <param name="canTips"> 是否能获得TIPS</param>
        /// <param name="getTipsData">获得TIPS prefab</param>
        /// <param name="destoryTipsData">销毁TIPS</param>
        public void SetCallback(Func<bool> canTips, Func<GameObject> getTipsData, Action<GameObject> destoryTipsData)
        {
            this.canTips = canTips;
            this.getTipsData = getTipsData;
            this.destoryTipsData = destoryTipsData;
        }

        GameObject I_Tipsable.GetTipsData()
        {
            // Returns null when no getter was set, which means no tooltip is shown.
            return getTipsData?.Invoke();
        }

        void I_Tipsable.DestoryTipsData(GameObject destoryObject)
        {
            // Falls back to Destroy when a null destroy delegate was passed explicitly.
            if (this.destoryTipsData == null)
            {
                Destroy(destoryObject);
                return;
            }
            this.destoryTipsData.Invoke(destoryObject);
        }
    }
}
