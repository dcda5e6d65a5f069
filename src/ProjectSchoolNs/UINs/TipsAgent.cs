/*
 * Lets other code supply tooltip content through events. GetTipsData returns what the GetTips
 * handler builds, or null when there is none. DestoryTipsData hands the object to DestoryTips, or
 * destroys it directly when no handler is set.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class TipsAgent : MonoBehaviour, I_Tipsable
    {
        public event Func<GameObject> GetTips;
        public event Action<GameObject> DestoryTips;
        GameObject I_Tipsable.GetTipsData()
        {
            return GetTips?.Invoke();
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            if (DestoryTips != null)
            {
                DestoryTips?.Invoke(destoryObject);
            }
            else
            {
                Destroy(destoryObject);
            }
        }

    }
}
