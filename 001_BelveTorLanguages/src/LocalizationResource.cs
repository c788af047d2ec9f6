/*
 * Stores a text key name and fallback text for LocalizationConverter, which parses the name as a
 * TextKey and returns the fallback when no translation matches.
 */
namespace BelveTor.Languages
{
    public class LocalizationResource : ILocalizationResource
    {
        #region Ctor
        public LocalizationResource(string textKeyName, string textFallbackValue)
        {
            TextKeyName = textKeyName;
            TextFallbackValue = textFallbackValue;
        }
        #endregion

        #region Properties
        public string TextKeyName { get; private set; }

        public string TextFallbackValue { get; private set; }
        #endregion

        #region Static Helpers
        public static LocalizationResource Create(TextKey? textKey, string fallback)
        {
            // The enum name produced here is what Convert parses back into a TextKey.
            return new LocalizationResource(textKey.HasValue ? textKey.ToString() : null, fallback);
        }

        public static LocalizationResource CreateLiteral(string literal)
        {
            // A null key name fails that parse, so Convert returns the literal unchanged.
            return new LocalizationResource(null, literal);
        }
        #endregion
    }
}
