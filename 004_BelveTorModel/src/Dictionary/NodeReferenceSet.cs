/*
 * Turns a map of numeric IDs to text IDs into a two-key table of NodeReferenceObjects, one per map
 * entry. Each is built as CONSTANT, with TextID set to the text, NumericID and
 * NodeReferenceNumericId set to the number, and ToolId, index and member 0. Callers look entries
 * up by either key, translate one key into the other with GetValue, test membership exactly or
 * ignoring case, and enumerate the stored objects. The map passed in is also kept and exposed as
 * NodeReferenceDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using BelveTor.Model.Values;

namespace BelveTor.Model.Dictionary
{
    /// <summary>
    /// A set of node references keyed both by numeric ID and by text. Every entry is a CONSTANT
    /// object that carries the text and numeric ID of its own keys.
    /// </summary>
    public class NodeReferenceSet : ILanguageResource, IEnumerable<NodeReferenceObject>, IEnumerable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _TextID;
        private readonly int    _NumericID;

        public string TextKeyName
        {
            get { return $"VCI_{_TextID.ToUpperInvariant().Replace(".", "_")}"; }
        }

        public string TextFallbackValue {get { return _TextID; } }

        private readonly MultiKeyDictionary<int, string, NodeReferenceObject> _entries = new MultiKeyDictionary<int, string, NodeReferenceObject>();
        private readonly Dictionary<int, string> _NodeReferenceDictionary = new Dictionary<int, string>();

        public NodeReferenceSet(string textID, int numericID, Dictionary<int, string> dictionary)
        {
            _TextID = textID;
            _NumericID = numericID;
            // Replaces the empty dictionary from the field initializer with the caller's instance.
            // Later changes to that instance show through NodeReferenceDictionary but are not
            // copied into _entries.
            _NodeReferenceDictionary = dictionary;
            foreach (var key in dictionary.Keys)
            {
                var value = dictionary[key];
                // Resource ID is 0 for every entry, and this constructor sets
                // NodeReferenceNumericId equal to the key.
                _entries.Add(key, value, new NodeReferenceObject(AccessType.CONSTANT, value, key, 0));
            }
        }

        /// <summary>
        /// Equality uses NodeReferenceObject's == operator, which compares all locator and identity
        /// fields. Stored entries have ToolId, index and member 0, so a reference to the same ID
        /// that carries a tool ID or an element index does not match.
        /// </summary>
        public bool ContainsEntry(NodeReferenceObject entry)
        {
            // Looks the entry up by its own NumericID. Stored entries carry their own key's
            // numeric ID, so this matches entries held by this set.
            return _entries.ContainsKey(entry.NumericID) && (_entries[entry.NumericID] == entry);
        }

        public bool DoesContain(ref string textValue)
        {
            if (textValue == null)
            {
                throw new ArgumentNullException("textValue");
            }
            if (textValue.Length <= 0)
            {
                throw new ArgumentOutOfRangeException("textValue is empty");
            }
            // An exact, case-sensitive match on the text key is tried first.
            if (_entries.ContainsKeySecondary(textValue))
            {
                return true;
            }

            // do a non-case-sensitive search
            foreach (string str in TextValues)
            {
                // ToUpper uses the current culture. On a match the ref argument is rewritten to
                // the stored spelling, so "blob" becomes "Blob" and can then be used as a key. The
                // first match in TextValues order wins.
                if (str.ToUpper() == textValue.ToUpper())
                {
                    textValue = str;
                    return true;
                }
            }

            return false;
        }

        public bool ContainsKey(string textId)
        {
            return _entries.ContainsKeySecondary(textId);
        }
        public bool ContainsKey(int numericId)
        {
            return _entries.ContainsKey(numericId);
        }

        #region Properties

        public string TextID { get { return _TextID; } }
        public int NumericID { get { return _NumericID; } }

        public int Count
        {
            get { return _entries.Count; }
        }

        public IEnumerable<string> TextValues
        {
            get { return _entries.KeysSecondary; }
        }

        public IEnumerable<int> NumberValues
        {
            get { return _entries.Keys; }
        }

        public Dictionary<int, string> NodeReferenceDictionary
        {
            get { return _NodeReferenceDictionary; }
        }

        #endregion

        #region Indexers
        public NodeReferenceObject this[string textId]
        {
            get { return _entries[textId]; }
        }
        public NodeReferenceObject this[int numericId]
        {
            get { return _entries[numericId]; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the stored object's TextID, which is the text key for
        /// numericID. A missing key surfaces whatever the MultiKeyDictionary indexer does.
        /// </summary>
        public string GetValue(int numericID)
        {
            return _entries[numericID].TextID;
        }

        public int GetValue(string textID)
        {
            // Returns the numeric key for a text key, read from the stored object's NumericID,
            // which the constructor set to that key.
            return _entries[textID].NumericID ;
        }

        #endregion

        #region Enumerators

        public IEnumerator<NodeReferenceObject> GetEnumerator()
        {
            return _entries.Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _entries.Items.GetEnumerator();
        }

        #endregion  //Enumerators
    }
}
