/*
 * Holds a titled list whose entries are transforms parented under ContentRoot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zennerix.CommonUI
{
    /// <summary>
    /// 展示列表
    /// </summary>
    public class CommonUIContentList : MonoBehaviour
    {
        public Text title;
        public Image titleIcon;
        
        public RectTransform ContentRoot;
        public void AddContent(Transform content)
        {
            // Parented with the world position kept. The object is then switched off and on so its
            // components run OnDisable and OnEnable again.
            content.SetParent(ContentRoot);
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        public void CleanContent()
        {
            // Destroy is deferred to the end of the frame, so childCount stays fixed while this
            // loop runs.
            for (int i = 0; i < ContentRoot.childCount; i++)
            {
                Destroy(ContentRoot.GetChild(i).gameObject);
            }

        }
    }
}
