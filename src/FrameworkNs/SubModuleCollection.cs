/*
 * Holds a typed list of sub-modules for one owner and exposes it read-only as ISubModule. The
 * owner comes from the constructor or later from SetOwner, which also passes it on to every
 * sub-module already added. Sub-modules added before any owner is set are given null until then.
 */
using System.Collections;
using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// The sub-modules of one owner, in the order they were added. Every added sub-module gets the
    /// owner and is created at once.
    /// </summary>
    public class SubModuleCollection<TSubModule, TOwner> : IReadOnlyList<ISubModule>
        where TSubModule : SubModule<TOwner>
        where TOwner : class
    {
        private readonly List<TSubModule> subModules = new List<TSubModule>();
        private TOwner owner;

        public SubModuleCollection()
        {
        }

        public SubModuleCollection(TOwner owner)
        {
            this.owner = owner;
        }

        public int Count => subModules.Count;

        public TSubModule this[int index] => subModules[index];

        ISubModule IReadOnlyList<ISubModule>.this[int index] => subModules[index];

        public void SetOwner(TOwner owner)
        {
            this.owner = owner;
            foreach (var subModule in subModules)
            {
                subModule.SetOwner(owner);
            }
        }

        public T AddSubModule<T>() where T : TSubModule, new()
        {
            return AddSubModule(new T());
        }

        /// <summary>
        /// The owner is set before Create runs, so the sub-module can already reach its owner while
        /// it is created; Create is called only after the sub-module is in the list.
        /// </summary>
        public T AddSubModule<T>(T subModule) where T : TSubModule
        {
            subModule.SetOwner(owner);
            subModules.Add(subModule);
            ((ISubModule)subModule).Create();
            return subModule;
        }

        /// <summary>
        /// Returns List's struct enumerator, so a foreach over the concrete collection does not box
        /// it.
        /// </summary>
        public List<TSubModule>.Enumerator GetEnumerator()
        {
            return subModules.GetEnumerator();
        }

        IEnumerator<ISubModule> IEnumerable<ISubModule>.GetEnumerator()
        {
            return subModules.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return subModules.GetEnumerator();
        }
    }
}
