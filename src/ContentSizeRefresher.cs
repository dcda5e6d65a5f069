/*
 * Forces an immediate layout rebuild on this object's RectTransform and on each active
 * descendant's, without waiting for Unity's own layout pass.
 */
using FrameworkNs;
using FrameworkNs.UINs;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ContentSizeRefresher : MonoBehaviour
{
    public void Refresh()
    {
        var components = gameObject.GetComponentsInChildren<RectTransform>();
        foreach (var component in components)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(component);
        }
    }
}
