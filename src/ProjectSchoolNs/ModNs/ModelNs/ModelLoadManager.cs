/*
 * Loads models through a loader per model path, made by a factory registered for the model type or
 * else by DefaultModelLoader. Every load goes under one shared, inactive root object. Repeated
 * requests for a path share that loader: finished or failed loads answer at once, and pending ones
 * add their callbacks. Release invalidates and disposes every loader and forgets them, but keeps
 * the root.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using UnityEngine;

namespace ProjectSchoolNs.ModNs.ModelNs
{
    /// <summary>
    /// Creates model loaders by model type (a registered factory, else DefaultModelLoader), keeps
    /// one loader per model path under a shared root, and releases them all on Release.
    /// </summary>
    public class ModelLoadManager : Singleton<ModelLoadManager>
    {
        /// <summary>
        /// Keyed by model type; registering the same type again replaces the factory.
        /// </summary>
        private readonly Dictionary<string, IFactory<string, IModelLoader>> factories = new Dictionary<string, IFactory<string, IModelLoader>>();
        /// <summary>
        /// Keyed by path alone, so a later request for the same path with another model type reuses
        /// the first loader.
        /// </summary>
        private readonly Dictionary<string, IModelLoader> loaders = new Dictionary<string, IModelLoader>();
        private GameObject root;

        public void RegisterModelLoaderFactory(string modelType, IFactory<string, IModelLoader> factory)
        {
            factories[modelType] = factory;
        }

        public IModelLoader CreateModelLoader(string modelType)
        {
            // The factory receives the model type as its argument.
            return factories.TryGetValue(modelType, out var factory) ? factory.CreateProduct(modelType) : new DefaultModelLoader();
        }

        /// <summary>
        /// A path already loaded answers at once; one still loading gets the callbacks added.
        /// </summary>
        public void LoadModel(string modelType, string modelPath, Action<GameObject> onLoadCompleted, Action onLoadFaild = null)
        {
            if (!loaders.TryGetValue(modelPath, out var loader))
            {
                // Unity's bool check is also false for a destroyed object, so the root is rebuilt
                // after destruction.
                if (!root)
                {
                    root = new GameObject(nameof(ModelLoadManager));
                    // Inactive, so everything loaded under it is inactive in the hierarchy until
                    // moved out.
                    root.SetActive(false);
                }
                loader = CreateModelLoader(modelType);
                // Added before loading starts, so a request that arrives during the load finds
                // this loader and subscribes instead of starting a second load.
                loaders.Add(modelPath, loader);
                loader.OnLoadCompleted += onLoadCompleted;
                if (onLoadFaild != null) loader.OnLoadFaild += onLoadFaild;
                loader.LoadModel(modelPath, root);
                return;
            }

            // Finish hands over loader.Model straight away and Error calls the failure callback at
            // once. Any other state is still pending, so the callbacks wait on the loader's
            // events.
            switch (loader.State)
            {
                case ModelLoadState.Finish:
                    onLoadCompleted?.Invoke(loader.Model);
                    break;
                case ModelLoadState.Error:
                    onLoadFaild?.Invoke();
                    break;
                default:
                    loader.OnLoadCompleted += onLoadCompleted;
                    if (onLoadFaild != null) loader.OnLoadFaild += onLoadFaild;
                    break;
            }
        }

        public void Release()
        {
            foreach (var loader in loaders.Values)
            {
                // IsValid is cleared before Dispose, for each loader in turn.
                loader.IsValid = false;
                loader.Dispose();
            }
            loaders.Clear();
        }
    }
}
