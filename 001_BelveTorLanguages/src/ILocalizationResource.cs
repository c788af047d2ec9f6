namespace BelveTor.Languages
{
    /// <summary>
    /// Interface to define the possible methods usable for translitaration.
    /// </summary>
    public interface ILocalizationResource
    {
        /// <summary>
        /// Text Key value associated with this resource.
        /// </summary>
        string TextKeyName { get; }

        /// <summary>
        /// Test value to fall back on if translation is not found.
        /// </summary>
        string TextFallbackValue { get; }
    }
}
