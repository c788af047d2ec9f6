using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BelveTor.Languages
{
    /// <summary>
    /// Singleton class to store all instances of translation objects.
    /// </summary>
    public class Translations
    {
        /// <summary>
        /// This instance.
        /// </summary>
        private static Translations _singleton;

        /// <summary>
        /// List of all translations.
        /// </summary>
        private Dictionary<CultureInfo, Translation> _translations = new Dictionary<CultureInfo, Translation>();

        /// <summary>
        /// Name of the culture used for the current language.
        /// </summary>
        private string _Name = "en";

        /// <summary>
        /// Stops anybody from creating this manually, since this is a singleton.
        /// </summary>
        private Translations()
        {
        }

        /// <summary>
        /// Instance property.
        /// </summary>
        public static Translations Instance
        {
            get
            {
                // Created lazily on first access.
                if (_singleton == null)
                {
                    _singleton = new Translations();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// Export property to get default translation.
        /// </summary>
        public Translation DefaultLanguage
        {
            // CultureInfo compares by name, so this new instance still finds the cached English
            // translation.
            get { return this[new CultureInfo("en")]; }
        }

        /// <summary>
        /// Name of the culture used for the current language.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// Export property to get translation for last set culture.
        /// </summary>
        public Translation CurrentLanguage
        {
            // Name must be a valid culture name, or the CultureInfo constructor throws.
            get { return this[new CultureInfo(_Name)]; }
        }

        /// <summary>
        /// Get translation for passed in culture.
        /// If the translation doesn't exist for that culture,
        /// the default translation returned.
        /// </summary>
        /// <value>The translation for the specified culture.</value>
        public Translation this[CultureInfo culture]
        {
            get
            {
                // if we've already created this translation, return it
                if (_translations.ContainsKey(culture))
                {
                    return _translations[culture];
                }

                // test for direct match
                if (SupportedLanuages.Contains(culture))
                {
                    // if we don't have one, create it and store it for the future
                    _translations.Add(culture, new Translation(culture));
                    return _translations[culture];
                }

                // test for parent (i.e. fr-be -> fr)
                else if (SupportedLanuages.Any(sl => culture.Name.StartsWith(sl.Name)))
                {
                    // get parent
                    CultureInfo parent = SupportedLanuages.First(sl => culture.Name.StartsWith(sl.Name));

                    // The parent is loaded and cached through this indexer, and the child culture
                    // shares the same Translation instance.
                    Translation translation = this[parent];
                    _translations.Add(culture, translation);

                    return _translations[culture];
                }

                // finally return the default, en
                return DefaultLanguage;
            }
        }

        /// <summary>
        /// Base culture is en, and we currently suuport 8 alternates.
        /// </summary>
        public static IEnumerable<CultureInfo> SupportedLanuages
        {
            // Each enumeration yields new CultureInfo instances, and they are compared by value.
            get
            {
                // english
                yield return new CultureInfo("en");

                // french
                yield return new CultureInfo("fr");

                // italian
                yield return new CultureInfo("it");

                // spanish
                yield return new CultureInfo("es");

                // german
                yield return new CultureInfo("de");

                // korean
                yield return new CultureInfo("ko");

                // chinese
                yield return new CultureInfo("zh");
                // zh-TW is listed on its own so that it loads its own resource instead of
                // resolving to the zh parent.
                yield return new CultureInfo("zh-TW");

                // turkish
                yield return new CultureInfo("tr");
            }
        }
    }
}
