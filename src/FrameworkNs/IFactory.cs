namespace FrameworkNs
{
    /// <summary>
    /// Makes a product for a key.
    /// </summary>
    public interface IFactory<in TKey, out TProduct>
    {
        TProduct CreateProduct(TKey key);
    }
}
