/*
 * Opens urlText in the system's default browser through Application.OpenURL when clicked; a null
 * or empty address does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 点击后用系统浏览器打开 urlText 指向的网页；地址为空时不做任何事
    /// </summary>
    public class UrlClickOpen : MonoBehaviour, IPointerClickHandler
    {
        public string urlText;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!string.IsNullOrEmpty(urlText))
            {
                Application.OpenURL(urlText);
            }
        }
    }
}
