using System;
using FrameworkNs;

namespace ProjectSchoolNs.ModNs.ModelNs
{
    /// <summary>
    /// A factory that makes each product with the given function, whatever the key.
    /// </summary>
    public class CommonFactory<T> : IFactory<string, T>
    {
        private readonly Func<T> create;

        public CommonFactory(Func<T> create)
        {
            this.create = create;
        }

        public T CreateProduct(string key)
        {
            return create();
        }
    }
}
