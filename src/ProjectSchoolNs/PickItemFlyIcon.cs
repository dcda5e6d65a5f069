using System;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 拾取道具时飞向背包按钮的图标；到达后随飞行物一起销毁，并发出 onDestroy
    /// </summary>
    public class PickItemFlyIcon : MonoBehaviour
    {
        public event Action onDestroy;
        public Image icon;

        /// <summary>
        /// Shows the first item's icon; an empty pack shows none.
        /// </summary>
        public void SetData(GameItemPack gameItemPack)
        {
            if (icon)
            {
                icon.sprite = gameItemPack.items.Count > 0 ? gameItemPack.items[0].template.Icon : null;
            }
        }

        /// <summary>
        /// Flies from its first frame, so the position the caller sets after SetData is the start.
        /// </summary>
        private void Start()
        {
            UI_Main.Instance.FlyToBagButtonNoInstance(gameObject);
        }

        private void OnDestroy()
        {
            onDestroy?.Invoke();
        }
    }
}
