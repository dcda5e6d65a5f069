/*
 * Spawns icon copies of template prefabs at a source transform on the top UI layer, animates them
 * toward each template's target, and raises OnFlyCompleted once the last one is gone. Emit works
 * out how many icons each template yields and schedules staggered EmitOne calls. EmitOne
 * instantiates an icon, adds it to the shared list and sets it up for the chosen mode. Update then
 * moves every listed icon each frame using unscaled time, through the scatter movement, the wait
 * after scattering, or the curve-based flight, and destroys icons that finish. In Scatter mode no
 * icon starts collapsing until every scheduled icon has been emitted and has finished scattering.
 */
using FrameworkNs;
using Zennerix;
using ProjectSchoolNs.UINs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;
using UnityExtensions.Tween;
using static CydaLin.Kit;
using Random = UnityExtensions.Random;

namespace ProjectSchoolNs.UINs
{
    public class FlyIconEmitter : MonoBehaviour
    {
        // 发射的特效模板
        [SerializeField]
        public FlyIconTemplate[] templates;

        // 从何处飞
        public Transform from;

        [SerializeField]
        private EmitMode emitMode;

        // 模式一 ( 发散后收束 ) 配置
        private bool isScatter => emitMode == EmitMode.Scatter;

        private bool isTweenEmit => emitMode == EmitMode.Tween;

        // 发散特效的半径范围
        public Vector2 scatterDistanceRange = new Vector2(100f, 200f);

        // 发散特效的移动速度 (px/s)
        public float scatterSpeed = 2000;

        // 发散后各特效开始收束的时间间隔
        public float postScatterInterval = 0.1f;

        // 三类通用的特效配置
        // 发射下一个特效之间的时间间隔, 防止特效重叠在一起看不见
        public float emitInterval = 0.1f;

        // 从初始位置飞到目标位置的持续时间
        public float flyDuration = 1f;

        // 自定义曲线
        public AnimationCurve positionCurve;

        /// <summary>
        /// Sampled with the same normalized flight time as positionCurve, and its value becomes a
        /// uniform local scale, so a curve ending at 0 shrinks the icon to nothing on arrival.
        /// </summary>
        public AnimationCurve scaleCurve;

        // 飞向指定目标的特效, 每个特效都记录了其目标
        private readonly List<FlyIcon> list = new List<FlyIcon>();

        // 即将或正在发射的特效数量
        private int count;

        // 已发射的特效数量
        private int emittedCount;

        // 随机数
        private Random random;

        #region Events

        /// <summary>
        /// 所有特效都飞完时发生
        /// </summary>
        public event Action OnFlyCompleted;

        #endregion

        #region Public

        /// <summary>
        /// 发射所有特效
        /// </summary>
        public void Emit()
        {
            // 目标数量
            count = emittedCount = 0;

            // 遍历所有模板
            foreach (FlyIconTemplate template in templates)
            {
                // 数量
                int value = Mathf.CeilToInt(template.value / template.alpha);
                // 对每个模板发射特效
                for (int i = 0; i < value; i++)
                {
                    // index counts icons across all templates, so the first icon of the second
                    // template gets the index after the last icon of the first template; in
                    // Scatter mode this index sets the wait after scattering.
                    int index = count;
                    // The delay restarts at zero for each template, so templates emit side by
                    // side. Example: value 5 and alpha 2 give CeilToInt(2.5) = 3 icons, delayed 0,
                    // 0.1 and 0.2 s with the default interval.
                    float delay = i * emitInterval;
                    if (delay > 0)
                    {
                        // index is copied into a local first so the lambda keeps this icon's value
                        // rather than the count field, which keeps growing before the task runs.
                        TaskRunner.Instance.RunDelayTask(delay, true, () => EmitOne(template, index));
                    }
                    else
                    {
                        EmitOne(template, index);
                    }
                    // 发射了一个特效
                    count++;
                }
            }
        }

        /// <summary>
        /// 使用特定数值发射特效
        /// </summary>
        public void Emit(params float[] values)
        {
            random = default;
            // Values are matched to templates by position; extra values or extra templates are
            // ignored, and templates without a value keep whatever value they already held.
            int count = Mathf.Min(values.Length, templates.Length);
            for (int i = 0; i < count; i++)
            {
                templates[i].value = values[i];
            }
            Emit();
        }

        // 发射一个特效, index 为特效下标
        private void EmitOne(FlyIconTemplate template, int index)
        {
            // 万一中途有状态变化, 防止可能的报错
            if (!this || !gameObject.activeInHierarchy || !enabled || !from || !template.to)
            {
                // `!this` uses Unity's destroyed-object check, which covers delayed tasks that run
                // after the emitter itself has been destroyed.
                return;
            }

            // Icons are parented to the top UI layer, not to the emitter, so they do not move with
            // it; Helpers.DestroySelf removes them when they finish or are cleared.
            GameObject go = Instantiate(template.prefab, UIManager.Instance.GetLayerTransform(UILayer.TopUI));
            // 出生点不用考虑和目标点的对称性, 只要相对于 fromTransform 就可以了
            Vector3 fromPosition = from.transform.position;
            go.transform.position = fromPosition;
            go.SetActive(true);

            FlyIcon icon = new FlyIcon
            {
                go = go,
                to = template.to.transform.position
            };
            list.Add(icon);
            emittedCount++;

            switch (emitMode)
            {
                case EmitMode.Scatter:
                    icon.isScattering = true;
                    float distance = scatterDistanceRange.RandomVector2();
                    icon.scatterTarget = fromPosition + (Vector3)(random.OnUnitCircle() * distance);
                    // Example: a drawn distance of 150 px at 2000 px/s scatters for 0.075 s, and
                    // an icon with index 4 then waits 4 × 0.1 = 0.4 s before collapsing.
                    icon.scatterDuration = distance / scatterSpeed;
                    icon.postScatterWaitTime = index * postScatterInterval;
                    break;
                case EmitMode.Tween:
                    TweenPlayer player = icon.go.GetComponent<TweenPlayer>();
                    if (player)
                    {
                        // isTweening keeps Update from moving the icon while its own tween plays;
                        // StartFly, hooked to onForwardArrived, clears the flag and starts the
                        // flight from wherever the tween left the icon.
                        icon.isTweening = true;
                        player.Sample(0);
                        player.SetForwardDirectionAndEnabled();
                        player.onForwardArrived += icon.StartFly;
                    }
                    else
                    {
                        // A prefab without a TweenPlayer behaves exactly like Default mode.
                        icon.StartFly();
                    }
                    break;
                default:
                    // Fly 类型, 直接开始飞行
                    icon.StartFly();
                    break;
            }
        }

        #endregion

        private void Update()
        {
            if (list.Count == 0)
            {
                return;
            }
            if (!from)
            {
                // If the source transform is lost, every icon is destroyed at once and
                // OnFlyCompleted is not raised.
                ClearAll();
                return;
            }

            // flyDuration 是动画长度, 不乘倍速
            float unscaleDeltaTime = Time.unscaledDeltaTime;
            // Scattering interpolates from the source's current position every frame, so a moving
            // source drags scattering icons along with it.
            Vector3 fromPosition = from.transform.position;

            // 正在发散中的第一第二阶段内可能仍然会发射特效, 等发射完再进行第三阶段
            bool canFly = emitMode == EmitMode.Scatter
                && (list.Any(i => i.isScattering) || emittedCount < count);

            // While canFly is true, icons that are not scattering neither count down their wait
            // nor advance their flight; in Default and Tween modes it is always false. The loop
            // runs backwards so RemoveAt can drop finished icons without skipping the next one.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                FlyIcon icon = list[i];
                if (icon.isScattering)
                {
                    // 正在发散
                    icon.time += unscaleDeltaTime;
                    if (icon.time < icon.scatterDuration)
                    {
                        float t = Mathf.Min(1f, icon.time / icon.scatterDuration);
                        icon.go.transform.position = Vector3.Lerp(fromPosition, icon.scatterTarget, t);
                    }
                    else
                    {
                        // 发散完毕
                        icon.isScattering = false;
                        // The post-scatter branch is an else-if, so the wait only starts counting
                        // from the next frame, and the icon stays at its last interpolated point
                        // until then.
                        icon.isPostScattering = true;
                    }
                }
                else if (!icon.isTweening && !canFly)
                {
                    // 一般的飞行
                    if (icon.isPostScattering)
                    {
                        // 正在发散后的收束中
                        icon.postScatterWaitTime -= unscaleDeltaTime;
                        // The wait is index × postScatterInterval, so icons collapse one after
                        // another in emission order.
                        if (icon.postScatterWaitTime > 0)
                        {
                            continue;
                        }
                        else
                        {
                            // 收束完毕
                            icon.isPostScattering = false;
                            // StartFly resets time and records the current position as the flight
                            // start; execution falls through, so the flight begins in this same
                            // frame.
                            icon.StartFly();
                        }
                    }
                    if (icon.time < flyDuration)
                    {
                        icon.time += unscaleDeltaTime;
                        // Time is advanced before sampling. Example: with flyDuration 1 s and 0.5
                        // s elapsed, t = 0.5 is passed through positionCurve for the lerp factor
                        // and through scaleCurve for the scale.
                        float t = Mathf.Min(1f, icon.time / flyDuration);
                        icon.go.transform.position = Vector3.Lerp(icon.from, icon.to, positionCurve.Evaluate(t));
                        icon.go.transform.localScale = Vector3.one * scaleCurve.Evaluate(t);
                    }
                    else
                    {
                        // 飞行完毕
                        Helpers.DestroySelf(icon.go);
                        // An icon is removed on the first frame after its time reaches
                        // flyDuration, so its last drawn frame used t = 1.
                        list.RemoveAt(i);
                    }
                }
            }

            if (list.Count <= 0)
            {
                // Later frames return at the empty-list check, so the event fires once per batch
                // unless new icons are emitted.
                OnFlyCompleted?.Invoke();
            }
        }

        private void OnDisable()
        {
            // Disabling destroys all icons in flight; delayed EmitOne calls that are still pending
            // return early while the object is inactive.
            ClearAll();
        }

        private void ClearAll()
        {
            foreach (FlyIcon icon in list)
            {
                Helpers.DestroySelf(icon.go);
            }
            list.Clear();
        }

        /// <summary>
        /// Per-icon state. The flags choose which phase Update runs: isScattering,
        /// isPostScattering, isTweening, or none of them for the plain flight.
        /// </summary>
        private class FlyIcon
        {
            public GameObject go;
            public float time;

            // -------- 模式一 ---------
            // 正在发散中
            public bool isScattering;
            public Vector3 scatterTarget;

            // 发散动画时间
            public float scatterDuration;

            // 完成发散后的等候时间
            public float postScatterWaitTime;

            // 完成发散后的收束阶段
            public bool isPostScattering;

            // 普通的飞行
            public Vector3 from;
            public Vector3 to;

            // -------- 模式二 ---------
            // 可能具有 Tween 组件
            public bool isTweening;

            /// <summary>
            /// Called directly in Default mode, after the post-scatter wait, or from a tween's
            /// onForwardArrived; it turns the icon into a plain flying icon that starts from its
            /// current position.
            /// </summary>
            public void StartFly()
            {
                time = 0;
                from = go.transform.position;
                isScattering = false;
                isTweening = false;
            }
        }

        [Serializable]
        public class FlyIconTemplate
        {
            public GameObject prefab;

            // 数值, 除以 alpha 得到发射的特效数量
            public float value;

            /// <summary>
            /// EmitOne skips an icon whose target is missing when the icon's turn comes.
            /// </summary>
            public Transform to;

            /// <summary>
            /// Example: value 7 with alpha 3 yields CeilToInt(2.33) = 3 icons, so a fractional
            /// remainder still adds one icon.
            /// </summary>
            public float alpha = 1;
        }

        private enum EmitMode
        {
            Default,    // 直线飞行
            Scatter,    // 先发散后收束
            Tween       // 带有 Tween 进行播放
        }
    }
}
