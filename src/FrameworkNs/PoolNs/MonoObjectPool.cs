using UnityEngine;

namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// A pool of copies of a prefab component under one parent. With autoActive the pool shows a
    /// taken object and hides a recycled one; otherwise the object does it (IPoolObject).
    /// </summary>
    public class MonoObjectPool<T> : ObjectPool<T> where T : Component
    {
        private readonly T prefab;
        private readonly Transform parent;
        private readonly bool autoActive;

        public MonoObjectPool(T prefab, Transform parent, bool autoActive = true) : base(null)
        {
            this.prefab = prefab;
            this.parent = parent;
            this.autoActive = autoActive;
            if (autoActive)
            {
                takeMethod = t => t.gameObject.SetActive(true);
                recycleMethod = t => t.gameObject.SetActive(false);
            }
            destoryMethod = t =>
            {
                if (t != null)
                {
                    Object.Destroy(t.gameObject);
                }
            };
        }

        protected override T Create()
        {
            T obj = Object.Instantiate(prefab, parent);
            if (autoActive)
            {
                obj.gameObject.SetActive(true);
            }
            return obj;
        }
    }
}
