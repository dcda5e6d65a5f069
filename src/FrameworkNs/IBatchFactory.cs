using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// Makes a whole set of products at once and adds them to the given collection.
    /// </summary>
    public interface IBatchFactory<TProduct>
    {
        void CreateProducts(ICollection<TProduct> products);
    }
}
