using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;

namespace BelveTor.Languages
{
    /// <summary>
    /// Class to deal with and manipulate translation xml files.
    /// </summary>
    public class Translation
    {
        /// <summary>
        /// Logger.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(typeof(Translation));

        /// <summary>
        /// Define culture this translation belongs to.
        /// </summary>
        private readonly CultureInfo _culture;

        /// <summary>
        /// Indicator if xml file was loaded from local file system.
        /// </summary>
        private bool _LoadedFromFile;

        /// <summary>
        /// Compiled dictionary with translation text.
        /// </summary>
        private Dictionary<TextKey, string> _dicCompiled = new Dictionary<TextKey, string>();

        /// <summary>
        /// Init translation.
        /// </summary>
        /// <param name="culture">Culture this translation belongs to.</param>
        public Translation(CultureInfo culture)
        {
            _culture = culture;
            XmlDocument doc = new XmlDocument();
            // A supported culture with no matching embedded resource gets a null stream, and
            // loading the document fails.
            using (Stream stream = ResourceStream)
            {
                doc.Load(stream);
                stream.Position = 0;
            }

            // Compile to dictionary
            _dicCompiled = XmlToTranslations(doc);
        }

        /// <summary>
        /// Name of the translation object.
        /// </summary>
        public string ResourceName
        {
            // The culture name is lowercased to build the resource name, so zh-TW reads
            // BelveTor.Languages.Translations.zh-tw.xml.
            get { return string.Format("BelveTor.Languages.Translations.{0}.xml", _culture.Name.ToLowerInvariant()); }
        }

        /// <summary>
        /// Stream for selected embedded resource.
        /// </summary>
        public Stream ResourceStream
        {
            get { return GetType().Assembly.GetManifestResourceStream(ResourceName); }
        }

        /// <summary>
        /// Get culture associated with translation.
        /// </summary>
        public CultureInfo Culture
        {
            get { return _culture; }
        }

        /// <summary>
        /// Indicator if xml file was loaded from local file system.
        /// </summary>
        public bool LoadedFromFile
        {
            get { return _LoadedFromFile; }
        }

        /// <summary>
        /// load translation from file or resource.
        /// </summary>
        private void LoadFromFile()
        {
            // The flag is set before the English early return, so SaveToFile accepts edits for
            // English too.
            _LoadedFromFile = true;

            //default is en, and we don't have an English file, so get out
            if (_culture.Name.ToLowerInvariant() == "en")
                return;

            // Try local file
            string filename = workingFolder + _culture.Name.ToLowerInvariant() + ".xml";
            FileInfo info = new FileInfo(filename);
            XmlDocument doc = new XmlDocument();
            // A null resolver stops the document from fetching external DTDs or entities.
            doc.XmlResolver = null;

            // make sure our folder exists
            if (!Directory.Exists(workingFolder))
            {
                Directory.CreateDirectory(workingFolder);
            }

            // If the file doesn't exist
            if (!File.Exists(filename))
            {
                // We will need to copy it from the embedded resource!
                doc.Load(ResourceStream);
                // When the file is missing, it is seeded from the embedded resource, and the
                // compiled table is then always built from the local file.
                ResourceStream.Position = 0;

                using (Stream stream = info.OpenWrite())
                    doc.Save(stream);
            }

            // Load from file
            using (Stream stream = info.OpenRead())
                doc.Load(stream);

            // Compile to dictionary
            _dicCompiled = XmlToTranslations(doc);
        }

        /// <summary>
        /// Save an update to a language file.
        /// </summary>
        /// <param name="textKey">The text ID to change.</param>
        /// <param name="value">The new value for that text id.</param>
        public void SaveToFile(TextKey textKey, string value)
        {
            // when we load from the file, we allow updates
            if (!_LoadedFromFile)
                return;

            // update our dictionary
            _dicCompiled[textKey] = value;

            // get the file where the translations are stored
            string filename = workingFolder + _culture.Name.ToLowerInvariant() + ".xml";

            // file exists obviously
            FileInfo info = new FileInfo(filename);

            // load the file into an xml document
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            // The whole file is read into memory before it is deleted below.
            using (FileStream stream = info.OpenRead())
            {
                doc.Load(stream);
            }

            // get all the text elements
            var textObjects = ((XmlElement)doc.SelectSingleNode("translations")).ChildNodes.OfType<XmlElement>().ToArray();
            // Only the first element whose normalised id equals the key name is changed. The
            // dictionary is updated even when no element matches.
            foreach (var te in textObjects)
            {
                // update the value of the textkey element for the value
                if (XmlId2TextKeyName(te.Attributes["id"].InnerText) == textKey.ToString())
                {
                    te.InnerText = value;
                    break;
                }
            }

            // delete the existing file
            File.Delete(filename);

            // write the new file
            using (Stream stream = info.OpenWrite())
            {
                // primary thing we want to do here is update
                // overwrite the values that are already there
                doc.Save(stream);
            }
        }

        /// <summary>
        /// Indexer for direct value retrieval.
        /// </summary>
        /// <param name="key">textkey</param>
        /// <returns>Text corresponding to passed in textkey.</returns>
        public string this[TextKey key]
        {
            // Throws KeyNotFoundException for a missing key, so callers check ContainsKey first.
            get { return _dicCompiled[key]; }
        }

        /// <summary>
        /// Check if there is an entry of that key value.
        /// </summary>
        /// <param name="key">text to check.</param>
        /// <returns>true if there is an entry.</returns>
        public bool ContainsKey(TextKey key)
        {
            return _dicCompiled.ContainsKey(key);
        }

        /// <summary>
        /// Compile texts from xml to a dictionary.
        /// </summary>
        /// <param name="doc">The xml document with the translation.</param>
        /// <returns></returns>
        private static Dictionary<TextKey, string> XmlToTranslations(XmlDocument doc)
        {
            Dictionary<TextKey, string> compiled = new Dictionary<TextKey, string>();

            // Loop thru all "text texts"
            foreach (XmlElement e in doc.SelectNodes("translations/text").OfType<XmlElement>())
            {
                // Try to get a valid textkey
                TextKey key;
                // Ids are normalised (upper-cased) before parsing, so the parse ignores case. Ids
                // that match no TextKey are skipped, and for duplicates the first entry wins.
                if (Enum.TryParse(XmlId2TextKeyName(e.Attributes["id"].Value), true, out key))
                {
                    // Add to dictionary
                    if (!compiled.ContainsKey(key))
                    {
                        compiled.Add(key, e.InnerText);
                    }
                }
            }

            return compiled;
        }

        /// <summary>
        /// Method to convert XML id to TextKey naming standard.
        /// </summary>
        /// <param name="xmlId">ID to convert.</param>
        /// <returns>The text ID.</returns>
        public static string XmlId2TextKeyName(string xmlId)
        {
            // Uppercases and turns dots and plus signs into underscores. For example,
            // menu.file+open becomes MENU_FILE_OPEN.
            return xmlId.ToUpperInvariant().Replace('.', '_').Replace("+", "_");
        }

        /// <summary>
        /// Default folder to manage translation language files.
        /// </summary>
        private static string workingFolder = @"C:\Temp\VEVerification\";
    }
}
