namespace FrameworkNs.LocalizationNs
{
    /// <summary>
    /// Makes the localization of one language (a mod's or a converted one) for the
    /// ILocalizationFactory that it is registered with.
    /// </summary>
    public interface ISubLocalizationFactory
    {
        ILanguageInfo Info { get; }

        ILocalization CreateProduct();
    }
}
