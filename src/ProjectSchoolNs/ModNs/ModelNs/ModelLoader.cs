/*
 * Loads a model file through TriLib under a root GameObject and reports the outcome through
 * events. LoadModel stores the path and root, sets State to Loading, and starts the load with this
 * class's callbacks. The options come from the subclass. OnLoad keeps the loaded root as Model and
 * calls InvokeLoadCompleted. OnError marks Error and raises OnLoadFaild. Dispose releases the
 * stream and context, destroys Model and drops all event subscribers.
 */
using System;
using TriLibCore;
using TriLibCore.Extensions;
using UnityEngine;

namespace ProjectSchoolNs.ModNs.ModelNs
{
    /// <summary>
    ///     抽象类，实现基本的逻辑。
    /// </summary>
    public abstract class ModelLoader : IModelLoader
    {
        //模型加载上下文
        protected AssetLoaderContext assetLoaderContext;

        //模型路径
        protected string modelPath;

        //模型根节点
        protected GameObject root;

        //模型加载配置
        protected abstract AssetLoaderOptions GetAssetLoaderOptions();


        public ModelLoadState State { get; protected set; }

        public GameObject Model { get; protected set; }

        /// <summary>
        /// Setting this to false makes InvokeLoadCompleted and OnError return early, leaving State
        /// unchanged and raising no event.
        /// </summary>
        public bool IsValid { get; set; }

        public event Action<GameObject> OnLoadCompleted;

        public event Action OnLoadFaild;

        /// <summary>
        ///     加载模型，该方法会使用子类提供的加载配置
        /// </summary>
        /// <param name="modelPath">模型的路径</param>
        /// <param name="root">放置模型的根节点</param>
        public void LoadModel(string modelPath, GameObject root)
        {
            //初始化
            this.modelPath = modelPath;
            this.root = root;
            State = ModelLoadState.Loading;

            //进行相关的配置
            var lo = GetAssetLoaderOptions();
            // This is forced on whatever the subclass returns, and Dispose checks this same flag
            // before disposing the stream.
            lo.CloseStreamAutomatically = true;
            assetLoaderContext = AssetLoader.LoadModelFromFile(modelPath, OnLoad, OnMaterialsLoad, OnProgress, OnError,
                root, lo);

            // Setting this opens the IsValid gate checked by the completion and error paths.
            IsValid = true;
        }

        /// <summary>
        /// 模型加载完毕后回调，如果需要自己重写加载模型的逻辑记得执行调用基类的<see cref="InvokeLoadCompleted"/>方法，执行事件
        /// </summary>
        /// <param name="context">上下文对象，来自TriLib</param>
        protected virtual void OnLoad(AssetLoaderContext context)
        {
            //获取到编辑好所有Transform数据的模型保存到Model里
            Model = context.RootGameObject;
            // Overrides of OnLoad must call this, or State never reaches Finish and subscribers
            // are never told.
            InvokeLoadCompleted();
        }
        //加载模型表面材质后调用，可以在该方法下继续加载纹理等数据
        protected virtual void OnMaterialsLoad(AssetLoaderContext context)
        {
        }

        //加载进度回调
        protected virtual void OnProgress(AssetLoaderContext context, float progress)
        {
        }

        //出现错误则执行这个方法
        protected virtual void OnError(IContextualizedError error)
        {
            if (!IsValid)
                return;

            State = ModelLoadState.Error;
            Debug.LogException(error.GetInnerException());
            OnLoadFaild?.Invoke();
            
        }

        /// <summary>
        /// 触发加载完毕的事件
        /// </summary>
        protected void InvokeLoadCompleted()
        {
            if (!IsValid)
                return;

            State = ModelLoadState.Finish;
            OnLoadCompleted?.Invoke(Model);
        }

        //手动释放，清除引用，释放内存
        public virtual void Dispose()
        {
            // The stream is disposed only if a context exists and it still holds a stream.
            if (assetLoaderContext is { Stream: { } } &&
                assetLoaderContext.Options.CloseStreamAutomatically)
                assetLoaderContext.Stream.TryToDispose();

            //<-------------清除所有引用------------>
            assetLoaderContext = null;

            //手动回收垃圾,和Dispose()释放的非托管资源
            GC.Collect();
            // Finalizers run between the two collections, so objects they release can be reclaimed
            // by the second collection.
            GC.WaitForPendingFinalizers();
            GC.Collect();

            if (Model)
            {
                UnityEngine.Object.Destroy(Model);
                Model = null;
            }

            // Clearing the events means later callbacks reach no subscriber.
            OnLoadCompleted = null;
            OnLoadFaild = null;
        }
    }
}
