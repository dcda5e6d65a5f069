using System;
using System.Collections.Generic;

namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// A pool of objects of one type: TakeOne hands back a recycled object or creates one.
    /// takeMethod and recycleMethod run on each take and recycle, after IPoolObject's own calls.
    /// </summary>
    public class ObjectPool<T> : IObjectPool<T> where T : class
    {
        protected Func<T> createMethod;
        protected Action<T> takeMethod;
        protected Action<T> recycleMethod;
        protected Action<T> destoryMethod;

        private readonly Stack<T> objects = new Stack<T>();
        private readonly HashSet<T> taken = new HashSet<T>(ReferenceEqualityComparer.Instance);

        /// <summary>
        /// How many objects are out of the pool now.
        /// </summary>
        public int TakeCount => taken.Count;

        /// <summary>
        /// For pools that set their methods themselves.
        /// </summary>
        protected ObjectPool()
        {
        }

        public ObjectPool(Func<T> createMethod, Action<T> takeMethod = null, Action<T> recycleMethod = null,
            Action<T> destoryMethod = null)
        {
            this.createMethod = createMethod;
            this.takeMethod = takeMethod;
            this.recycleMethod = recycleMethod;
            this.destoryMethod = destoryMethod;
        }

        /// <summary>
        /// Creates initCount objects up front and keeps them in the pool.
        /// </summary>
        public ObjectPool(int initCount, Func<T> createMethod, Action<T> recycleMethod)
            : this(createMethod, null, recycleMethod)
        {
            for (int i = 0; i < initCount; i++)
            {
                objects.Push(createMethod());
            }
        }

        public T TakeOne()
        {
            T obj = objects.Count > 0 ? objects.Pop() : Create();
            if (obj is IPoolObject poolObject)
            {
                poolObject.OnTake();
            }
            takeMethod?.Invoke(obj);
            taken.Add(obj);
            return obj;
        }

        public void Recycle(T obj)
        {
            if (obj == null || (!taken.Remove(obj) && objects.Contains(obj)))
            {
                return;
            }
            if (obj is IPoolObject poolObject)
            {
                poolObject.OnRecycle();
            }
            recycleMethod?.Invoke(obj);
            objects.Push(obj);
        }

        /// <summary>
        /// Gives back every object that is out.
        /// </summary>
        public void RecycleAll()
        {
            foreach (var obj in new List<T>(taken))
            {
                Recycle(obj);
            }
        }

        /// <summary>
        /// Drops every pooled object, calling destoryMethod on each.
        /// </summary>
        public void Clear()
        {
            while (objects.Count > 0)
            {
                T obj = objects.Pop();
                destoryMethod?.Invoke(obj);
            }
        }

        /// <summary>
        /// Takes one object that goes back to the pool when the scope is disposed.
        /// </summary>
        public Scope TakeScope()
        {
            return new Scope(this, TakeOne());
        }

        public Scope TakeScope(out T obj)
        {
            obj = TakeOne();
            return new Scope(this, obj);
        }

        protected virtual T Create()
        {
            if (createMethod == null)
            {
                throw new InvalidOperationException($"ObjectPool<{typeof(T).Name}> has no create method");
            }
            return createMethod();
        }

        public struct Scope : IDisposable
        {
            private ObjectPool<T> pool;

            public T Object { get; private set; }

            public Scope(ObjectPool<T> pool, T obj)
            {
                this.pool = pool;
                Object = obj;
            }

            public void Dispose()
            {
                if (pool != null)
                {
                    pool.Recycle(Object);
                    pool = null;
                    Object = null;
                }
            }
        }
    }

    /// <summary>
    /// One shared pool per type, for objects with a public parameterless constructor.
    /// </summary>
    public static class ObjectPool
    {
        private static readonly Dictionary<Type, Action> cleaners = new Dictionary<Type, Action>();

        private static class TypePool<T> where T : class, new()
        {
            public static readonly ObjectPool<T> Pool = Register();

            private static ObjectPool<T> Register()
            {
                var pool = new ObjectPool<T>(() => new T());
                lock (cleaners)
                {
                    cleaners[typeof(T)] = pool.Clear;
                }
                return pool;
            }
        }

        public static T TakeOne<T>() where T : class, new()
        {
            return TypePool<T>.Pool.TakeOne();
        }

        public static void Recycle<T>(T obj) where T : class, new()
        {
            TypePool<T>.Pool.Recycle(obj);
        }

        /// <summary>
        /// Empties every shared pool.
        /// </summary>
        public static void Clean()
        {
            lock (cleaners)
            {
                foreach (var cleaner in cleaners.Values)
                {
                    cleaner();
                }
            }
        }
    }
}
