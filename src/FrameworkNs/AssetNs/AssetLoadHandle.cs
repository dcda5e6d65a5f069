using System.Collections;

namespace FrameworkNs.AssetNs
{
    /// <summary>
    /// An asset load that a coroutine can wait for; Asset holds the result once it is done.
    /// </summary>
    public class AssetLoadHandle<T> : IEnumerator where T : UnityEngine.Object
    {
        private readonly IAssetLoader loader;
        private readonly string path;

        private bool isDone;
        public T Asset { get; private set; }

        public AssetLoadHandle(IAssetLoader loader, string path)
        {
            this.loader = loader;
            this.path = path;
        }

        object IEnumerator.Current => null;

        /// <summary>
        /// Loads on the first step and finishes.
        /// </summary>
        bool IEnumerator.MoveNext()
        {
            if (!isDone)
            {
                Asset = loader.LoadAsset<T>(path);
                isDone = true;
            }
            return false;
        }

        void IEnumerator.Reset()
        {
        }
    }
}
