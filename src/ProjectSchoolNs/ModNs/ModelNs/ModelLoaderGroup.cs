/*
 * Tracks a batch of model loads by path through ModelLoadManager. It raises per-model success or
 * failure callbacks and events, and fires OnAllCompleted whenever the set of pending paths becomes
 * empty. CompletedDo runs a callback at once when nothing is pending, and otherwise queues it on
 * OnAllCompleted.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.ModNs.ModelNs
{
    public class ModelLoaderGroup : IModelLoaderGroup
    {
        // 这个属性存放了还没加载完成的路径
        private HashSet<string> modelPaths = new HashSet<string>();

        public event Action OnAllCompleted;
        public event Action<GameObject> OnModelLoadCompleted;
        public event Action OnModelLoadFaild;

        public void LoadModel(string modelType, string modelPath, Action<GameObject> onloadCompleted, Action onloadFaild)
        {
            // Null or empty paths are ignored and never count as pending.
            if (string.IsNullOrEmpty(modelPath)) return;
            // 已经加入到集合中的模型跳过
            if (!modelPaths.Add(modelPath)) return;

            // Both callbacks remove the path from the pending set and return silently if it was
            // already gone, so a duplicate callback raises nothing. For example, loading A and B,
            // then A succeeding leaves one path pending; B failing then empties the set and fires
            // OnAllCompleted.
            Singleton<ModelLoadManager>.Instance.LoadModel(modelType, modelPath,
                model =>
                {
                    // 从集合中移除已经加载完成的模型
                    if (!modelPaths.Remove(modelPath)) return;
                    // 当前模型加载完成回调
                    onloadCompleted?.Invoke(model);
                    // The group-wide event fires after the caller's own callback for that model.
                    OnModelLoadCompleted?.Invoke(model);

                    // 当所有模型加载完成
                    if (modelPaths.Count <= 0)
                        OnAllCompleted?.Invoke();
                },
                () =>
                {
                    // 从集合中移除 加载失败 的模型
                    if (!modelPaths.Remove(modelPath)) return;
                    // 当前模型加载失败回调
                    onloadFaild?.Invoke();
                    // A failure still counts as finished, so OnAllCompleted can fire even if every
                    // load failed.
                    OnModelLoadFaild?.Invoke();

                    // 当所有模型加载完成
                    if (modelPaths.Count <= 0)
                        OnAllCompleted?.Invoke();
                });
        }

        public void CompletedDo(Action completed)
        {
            if (completed == null) return;

            // 模型已加载完成直接调用
            if (modelPaths.Count <= 0)
            {
                completed();
                return;
            }

            // A queued callback stays subscribed, so it runs again each time a later batch empties
            // the pending set.
            OnAllCompleted += completed;
        }
    }
}
