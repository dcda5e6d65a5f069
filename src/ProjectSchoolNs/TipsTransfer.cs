/*
 * Forwards tips requests to a serialized target that implements I_Tipsable. With no such target it
 * reports not tipsable, returns no data and destroys the passed object itself.
 */
using UnityEngine;
using ProjectSchoolNs;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 和老UI不一样,老UI可以代理一个对象,它会从那个对象提取Tips.
    /// 这个类的作用仅仅就是空壳,打包成一个可以移动的预制体.用于将Tips分配到指定的父组件下.
    /// </summary>
    public class TipsTransfer : MonoBehaviour, I_Tipsable
    {
        [SerializeField]
        MonoBehaviour target;
        I_Tipsable tipsable;
        void Awake()
        {
            // Resolved once in Awake; a target that does not implement the interface leaves this
            // null, and later changes to target are not picked up.
            tipsable = target as I_Tipsable;
        }
        public bool Tipsable => tipsable == null ? false : tipsable.Tipsable;
        public GameObject GetTipsData()
        {
            if (tipsable == null) { return null; }
            return tipsable.GetTipsData();
        }

        public void DestoryTipsData(GameObject destoryObject)
        {
            if (tipsable != null)
            {
                tipsable.DestoryTipsData(destoryObject);
            }
            else
            {
                Helpers.DestroySelf(destoryObject);
            }
        }
    }
}
