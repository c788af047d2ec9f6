using System;
using System.Globalization;
using System.Threading;

namespace BelveTor.Languages
{
    /// <summary>
    /// Converter used to convert objects implementing <see cref="ILocalizationResource"/> to string.
    /// </summary>
    public class LocalizationConverter
    {
        /// <summary>
        /// English Culture.
        /// </summary>
        private static readonly CultureInfo _ENCulture = new CultureInfo("en");

        /// <summary>
        /// Method to convert key/value to a string in the correct language
        /// No str means to use the default translation.
        /// </summary>
        /// <param name="value">Value can be <see cref="ILocalizationResource"/> or <see cref="TextKey"/> value.</param>
        /// <param name="targetType">Expected type.</param>
        /// <param name="parameter">Optional <see cref="TextKey"/> that takes precedence over the value.</param>
        /// <param name="culture">Culture of the operation.</param>
        /// <returns>The translated string.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // If the value is already a string then we don't have to do anything
            if (value is string)
                return value;

            // We can only convert if we get a valid value
            if (value == null)
                return null;

            // Any culture other than English is switched to English
            if (culture.TwoLetterISOLanguageName != "en")
            {
                // Every non-English culture is replaced here, so the lookup below always uses the
                // English table whatever the thread's UI culture is.
                culture = _ENCulture;
            }

            string fallback = null;

            // Setup translation resource from value
            if (value is ILocalizationResource)
            {
                ILocalizationResource resource = value as ILocalizationResource;

                // Store fallback value for translations we don't support yet
                fallback = resource.TextFallbackValue;

                TextKey key;
                // A null or unknown key name fails to parse, and the resource object stays the
                // value. Only its fallback can then be returned.
                if (Enum.TryParse(resource.TextKeyName, out key))
                    value = key;
            }

            // Check if we can convert a Type into a translatable value
            TextKey typeKey;
            // A Type is mapped by its full name, so nested type A.B+C looks up key A_B_C.
            if (value is Type && Enum.TryParse(Translation.XmlId2TextKeyName((value as Type).FullName), out typeKey))
                value = typeKey;

            // Check if we have to convert enumerations into real texts
            Type valueType = value.GetType();
            TextKey enum2TextKey;
            // Enum values other than TextKey are mapped by full type name plus member name. For
            // example, member Red of enum A.Color becomes key A_COLOR_RED. If no TextKey has that
            // name, the enum value is returned unchanged.
            if (!(value is TextKey) && valueType.IsEnum && Enum.TryParse(Translation.XmlId2TextKeyName(valueType.FullName + "." + Enum.GetName(valueType, value)), out enum2TextKey))
                value = enum2TextKey;

            // Setup key from value / parameter
            TextKey? key2 = parameter is TextKey ? (TextKey)parameter : value is TextKey ? (TextKey?)value : null;
            // Without a key, a resource falls back to its fallback text and any other value is
            // returned unchanged.
            if (key2.HasValue)
            {
                // Get the correct translation object
                Translation translation = Translations.Instance[culture];

                // Use correct language
                if (translation.ContainsKey(key2.Value))
                    return translation[key2.Value];

                // Fallback to english language
                if (Translations.Instance.DefaultLanguage.ContainsKey(key2.Value))
                    return Translations.Instance.DefaultLanguage[key2.Value];

                // Fallback to provided fallback value
                if (fallback != null)
                    return fallback;

                // Reached only when neither the culture table nor English has the key and there is
                // no fallback text. Bare TextKey and enum conversions carry no fallback, so they
                // end here when the text is missing.
                throw new ArgumentOutOfRangeException(string.Format("{0} does not have a valid translation", key2.Value));
            }

            // Fallback: if nothing could be converted we return the fallback value
            if (fallback != null)
                return fallback;

            // Last fallback: we return the original value
            return value;
        }

        /// <summary>
        /// Conversion back is not supported.
        /// </summary>
        /// <param name="value">The culture-specific object to convert to the source type.</param>
        /// <param name="targetType">Expected type.</param>
        /// <param name="parameter">Additional parameters are not used.</param>
        /// <param name="culture">Culture of the operation.</param>
        /// <returns>Null</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion of back is not supported
            return null;
        }

        /// <summary>
        /// Method to convert key/value to a string in the correct language
        /// No str means to use the default translation.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <returns>String value if convertable.</returns>
        public static string ConvertTextKey(TextKey key)
        {
            // Each helper builds a new converter with the thread's UI culture. Because Convert
            // forces English, the result does not depend on that culture.
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            LocalizationConverter converter = new LocalizationConverter();
            return converter.Convert(key, typeof(string), null, culture) as string;
        }

        /// <summary>
        /// Method to convert key/value to a string in the correct language.
        /// </summary>
        /// <param name="resource">Resource.</param>
        /// <returns>String value if convertable.</returns>
        public static string ConvertResource(ILocalizationResource resource)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            LocalizationConverter converter = new LocalizationConverter();
            return converter.Convert(resource, typeof(string), null, culture) as string;
        }

        /// <summary>
        /// Method to convert an enum value to a string in the correct language.
        /// No string means to use the default translation.
        /// </summary>
        /// <typeparam name="T">Enum Type.</typeparam>
        /// <param name="enumValue">Enum Value.</param>
        /// <returns>String value if convertable.</returns>
        public static string ConvertEnum<T>(T enumValue) where T : struct, IConvertible
        {
            // The struct and IConvertible constraints still admit non-enum types such as int, so
            // this is checked at run time.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            LocalizationConverter converter = new LocalizationConverter();
            return converter.Convert(enumValue, typeof(string), null, culture) as string;
        }
    }
}
