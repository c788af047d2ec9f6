/*
 * Builds a two-key table of CONSTANT OperandObjects from a map of numeric IDs to text IDs, one per
 * map entry. Each object's TextID and NumericID equal that entry's text and number. The table
 * answers lookups by either key, converts one key into the other, checks whether a text is present
 * exactly or ignoring case, and enumerates the stored operands. The selector members of the stored
 * operands keep their defaults.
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
	/// Operand counterpart of NodeReferenceSet, with the same keying. Every entry carries the text
	/// and numeric ID of its own keys and has AccessType.CONSTANT.
	/// </summary>
	public class OperandSet : ILanguageResource, IEnumerable<OperandObject>, IEnumerable
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly string _TextID;
		private readonly int    _NumericID;

		public string TextKeyName
		{
			get { return $"VCI_{_TextID.ToUpperInvariant().Replace(".", "_")}"; }
		}

		public string TextFallbackValue{get{ return _TextID;}}

		private readonly MultiKeyDictionary<int, string, OperandObject> _entries = new MultiKeyDictionary<int, string, OperandObject>();
		private readonly Dictionary<int, string> _OperandDictionary = new Dictionary<int, string>();

		public OperandSet(string textID, int numericID, Dictionary<int, string> dictionary)
		{
			_TextID = textID;
			_NumericID = numericID;
			foreach (var key in dictionary.Keys)
			{
				var value = dictionary[key];
				// Resource ID is 0 for every entry; ToolIndex, OperandNumericId, OptionalIndex and
				// OptionalRegex stay unset.
				_entries.Add(key, value, new OperandObject(AccessType.CONSTANT, value, key, 0));
			}
		}

		/// <summary>
		/// Looks up by the argument's NumericID first, so an operand whose numeric ID is not a key
		/// returns false without any comparison.
		/// </summary>
		public bool ContainsEntry(OperandObject entry)
		{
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
				// Compares with culture-sensitive ToUpper. On a hit the ref argument is replaced
				// with the stored spelling, so "edge" becomes "Edge". The first match in
				// TextValues order wins.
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

		/// <summary>
		/// The text keys; DoesContain scans these for its case-insensitive fallback.
		/// </summary>
		public IEnumerable<string> TextValues
		{
			get { return _entries.KeysSecondary; }
		}

		public IEnumerable<int> NumberValues
		{
			get { return _entries.Keys; }
		}

		#endregion

		#region Indexers
		public OperandObject this[string textId]
		{
			get { return _entries[textId]; }
		}
		public OperandObject this[int numericId]
		{
			get { return _entries[numericId]; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns the entry's TextID, which is the text key for numericID.
		/// </summary>
		public string GetValue(int numericID)
		{
			return _entries[numericID].TextID;
		}

		/// <summary>
		/// Returns the entry's NumericID, which is the numeric key for textID.
		/// </summary>
		public int GetValue(string textID)
		{
			return _entries[textID].NumericID;
		}

		#endregion

		#region Enumerators

		public IEnumerator<OperandObject> GetEnumerator()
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
