// Stand-in for TriLib (TriLibCore): no model importer is here, so a loaded model is a blank placeholder object named after its file; a missing file is reported as an error.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TriLibCore.General
{
    public enum AnimationType { None, Legacy, Generic, Humanoid }
}

namespace TriLibCore.Extensions
{
    public static class StreamExtensions
    {
        public static void TryToDispose(this Stream stream)
        {
            try { stream?.Dispose(); }
            catch (Exception) { }
        }
    }
}

namespace TriLibCore
{
    public class AssetLoaderOptions
    {
        public bool ImportMaterials = true;
        public bool AddAssetUnloader = true;
        public bool CloseStreamAutomatically;
        public General.AnimationType AnimationType = General.AnimationType.Generic;
    }

    public class AssetLoaderContext
    {
        public AssetLoaderOptions Options;
        public string Filename;
        public Stream Stream;
        public GameObject RootGameObject;
        public GameObject WrapperGameObject;
    }

    public interface IContextualizedError
    {
        Exception GetInnerException();
    }

    public class ContextualizedError : IContextualizedError
    {
        readonly Exception inner;

        public AssetLoaderContext Context { get; }

        public ContextualizedError(Exception inner, AssetLoaderContext context)
        {
            this.inner = inner;
            Context = context;
        }

        public Exception GetInnerException() => inner;
    }

    public static class AssetLoader
    {
        /// <summary>
        /// Both arguments are ignored here, and the result is always a plain set of default
        /// options.
        /// </summary>
        public static AssetLoaderOptions CreateDefaultLoaderOptions(bool generateAssets = false, bool supressWarning = false) => new AssetLoaderOptions();

        // Loads on a later frame, as the real loader does: onLoad and onMaterialsLoad get the placeholder root, or onError when the file can't be read.
        public static AssetLoaderContext LoadModelFromFile(string path, Action<AssetLoaderContext> onLoad = null, Action<AssetLoaderContext> onMaterialsLoad = null,
            Action<AssetLoaderContext, float> onProgress = null, Action<IContextualizedError> onError = null, GameObject wrapperGameObject = null, AssetLoaderOptions assetLoaderOptions = null)
        {
            var context = new AssetLoaderContext { Options = assetLoaderOptions ?? new AssetLoaderOptions(), Filename = path, WrapperGameObject = wrapperGameObject };
            Dispatcher.Queue(() =>
            {
                try
                {
                    // The file is opened only to find out whether it can be read; no model data is
                    // parsed from it.
                    context.Stream = File.OpenRead(path);
                }
                catch (Exception e)
                {
                    onError?.Invoke(new ContextualizedError(e, context));
                    return;
                }
                if (context.Options.CloseStreamAutomatically) context.Stream.Dispose();
                context.RootGameObject = new GameObject(Path.GetFileNameWithoutExtension(path));
                if (wrapperGameObject) context.RootGameObject.transform.SetParent(wrapperGameObject.transform, false);
                if (context.Options.AddAssetUnloader) context.RootGameObject.AddComponent<AssetUnloader>();
                // Progress is reported once, straight at 1, rather than step by step as the load
                // goes on.
                onProgress?.Invoke(context, 1f);
                onLoad?.Invoke(context);
                onMaterialsLoad?.Invoke(context);
            });
            return context;
        }
    }

    // Added to a loaded model's root: destroying it frees the assets the load allocated.
    public class AssetUnloader : MonoBehaviour
    {
        /// <summary>
        /// The stub's loader never adds anything here, so destroying the root frees nothing.
        /// </summary>
        public List<UnityEngine.Object> Allocations = new List<UnityEngine.Object>();

        void OnDestroy()
        {
            if (Allocations == null) return;
            foreach (var o in Allocations) if (o) Destroy(o);
            Allocations.Clear();
        }
    }

    // Runs queued loader work in the next frame's Update.
    class Dispatcher : MonoBehaviour
    {
        static Dispatcher instance;
        readonly Queue<Action> queue = new Queue<Action>();

        internal static void Queue(Action action)
        {
            if (!instance)
            {
                var go = new GameObject("TriLibDispatcher") { hideFlags = HideFlags.HideAndDontSave };
                DontDestroyOnLoad(go);
                instance = go.AddComponent<Dispatcher>();
            }
            instance.queue.Enqueue(action);
        }

        void Update()
        {
            for (int n = queue.Count; n > 0; n--) queue.Dequeue()();
        }
    }
}

namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class ItemWithStream
    {
        public string Name;
        public Stream Stream;

        public bool HasData => !string.IsNullOrEmpty(Name) || Stream != null;
    }

    // No desktop file dialog is here: every panel comes back as cancelled (nothing picked).
    public static class StandaloneFileBrowser
    {
        public static IList<ItemWithStream> OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect) => new List<ItemWithStream>();

        public static IList<ItemWithStream> OpenFilePanel(string title, string directory, string extension, bool multiselect) => new List<ItemWithStream>();
    }
}
