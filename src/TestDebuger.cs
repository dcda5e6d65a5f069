/*
 * Debug component that exposes recordable data histories in the inspector, drawn by the attributes
 * on each field, and sets up fade-in tweens on its direct children. Set adds a
 * TweenCanvasGroupAlpha from 0 to 1 to each child's TweenPlayer. Set2 then fetches that animation
 * and points it at the child's CanvasGroup, so Set has to run first.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityExtensions.Tween;

class testDebuger : SerializedMonoBehaviour
{
    [RecourdableEventData()] public RecourdableEventData<float> dataHistory2;
    [RecourdableStateData(height = 50)] public RecourdableStateData<float> dataHistory1;
    [RecourdableValueData(height = 120, lineColor = "@UnityEngine.Color.green")] 
    public RecourdableValueData dataHistory3;
    [RecourdableValueData(height = 120, lineColor = "@UnityEngine.Color.red")] 
    public RecourdableValueData dataHistory4;
    [RecourdableValueData(height = 120, lineColor = "@UnityEngine.Color.red")] 
    public List<RecourdableValueData> dataTest;

    private void Set()
    {
        // 创建Tween
        for (int i = 0; i < transform.childCount; i++)
        {
            // Each direct child needs a TweenPlayer component.
            var tween = transform.GetChild(i).GetComponent<TweenPlayer>()
                .AddAnimation<TweenCanvasGroupAlpha>();
            tween.from = 0;
            tween.to = 1;
        }
    }

    private void Set2()
    {
        // 修改targets target
        for (int i = 0; i < transform.childCount; i++)
        {
            var tween = transform.GetChild(i).GetComponent<TweenPlayer>()
                .GetAnimation<TweenCanvasGroupAlpha>();
            var cg = transform.GetChild(i).GetComponent<CanvasGroup>();
            tween.target = cg;
        }
    }
}
