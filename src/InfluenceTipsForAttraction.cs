/*
 * Plays the tips panel's tween forward while the pointer is over this object and backward when it
 * leaves. Helpers also destroy tip objects and switch the main data panel's tab by name.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityExtensions.Tween;
using FrameworkNs;
public class InfluenceTipsForAttraction : MonoBehaviour,IPointerEnterHandler,  IPointerExitHandler
{
    public ValueModifyerShowerHQ_Influence Tips;
    public GameObject GetTipsData()
    {
        return Tips.gameObject;
    }

    public void DestoryTipsData(GameObject destoryObject)
    {
        Helpers.DestroySelf(destoryObject);
    }

    public void SelectPage(string name)
    {
        UI_Main.Instance.dataPanel.TabControl.SelectTab(name);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        var tween = Tips.GetComponent<TweenPlayer>();
        tween.SetBackDirectionAndEnabled();
    }

    /// <summary>
    /// This is implemented explicitly, so it is reached only through the interface, as the event
    /// system calls it.
    /// </summary>
    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        var tween = Tips.GetComponent<TweenPlayer>();
        var data = GetTipsData();
        tween.SetForwardDirectionAndEnabled();
    }
}
