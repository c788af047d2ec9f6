using BelveTor.Languages;

namespace BelveTor.Model.Values
{
    /// <summary>
    /// A text that is looked up by key, with a fallback when no key or translation is available
    /// </summary>
    public class LanguageResource : ILanguageResource
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="textKeyName">The name of the text key, may be null</param>
        /// <param name="textFallbackValue">The text to use when the key cannot be resolved</param>
        public LanguageResource(string textKeyName, string textFallbackValue)
        {
            TextKeyName = textKeyName;
            TextFallbackValue = textFallbackValue;
        }

        /// <summary>
        /// The name of the text key
        /// </summary>
        public string TextKeyName { get; private set; }

        /// <summary>
        /// The text to use when the key cannot be resolved
        /// </summary>
        public string TextFallbackValue { get; private set; }

        /// <summary>
        /// Creates a resource from an optional text key and a fallback text
        /// </summary>
        public static LanguageResource Create(TextKey? textKey, string fallback)
        {
            // A key that has no value produces a null key name, so only the fallback text can be
            // shown.
            return new LanguageResource(textKey.HasValue ? textKey.Value.ToString() : null, fallback);
        }

        /// <summary>
        /// Creates a resource that always shows the given text
        /// </summary>
        public static LanguageResource CreateLiteral(string literal)
        {
            return new LanguageResource(null, literal);
        }
    }
}
