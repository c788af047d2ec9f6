#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using BelveTor.Networking;
using BelveTor.Model.Dictionary;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.MemoryCore.Payloads;
using BelveTor.Languages;

#endregion

namespace BelveTor.Model.SystemDebugLog
{
	/// <summary>
	/// Creates log events out of firmware log entries using information that is available in a dictionary.
	/// </summary>
	public class LogEventFactory
	{
		#region Encapsulated types and variables

		public const uint DebugLogEventID = 0;

		readonly LogEventType DefaultEventType;

		readonly LogEventType DebugInfoEventType;

		readonly LogEventType DebugErrorEventType;

		readonly string DefaultModule;

		readonly DeviceDictionary _dictionary;

		readonly Dictionary<uint, LogEventType> _eventTypes = new Dictionary<uint, LogEventType>();

		readonly Dictionary<string, TextKey> _eventCategories = new Dictionary<string, TextKey>();

		readonly Dictionary<ushort, LogEventDataFormatter> _eventDataTypes = new Dictionary<ushort, LogEventDataFormatter>();

		readonly Dictionary<ushort, TextKey> _eventChangeSources = new Dictionary<ushort, TextKey>();

		readonly Dictionary<uint, string> _modules = new Dictionary<uint, string>();

		#endregion

		#region Initialization

		/// <summary>Creates a new log event factory object.</summary>
		/// <param name="stream">Stream with XML resource data containing <see cref="LogEvent"/> descriptions. Must live at least as long as the log event factory object.</param>
		/// <param name="dictionary">Device dictionary used to resolve resource IDs and enumeration values in event data</param>
		/// <exception cref="System.Xml.XmlException">Error parsing event description</exception>
        public LogEventFactory(Stream stream, DeviceDictionary dictionary)
		{
			_dictionary = dictionary;

			// The constructor loads the same stream three times, once each for enumerations,
			// events and modules. The position is reset before each load so every pass starts at
			// the document root.
			stream.Position = 0;
			// Root, Enumerations, Events and ModuleIds must exist. A missing element gives a
			// NullReferenceException rather than an XmlException, and callers such as Import do
			// not translate that exception.
			foreach (var enumeration in XDocument.Load(stream).Root.Element("Enumerations").Elements("Enumeration"))
			{
				var type = GetString(enumeration, "TypeID");
				if (type != null)
				{
					if (type.Equals("Categories"))
						foreach (var enumerator in enumeration.Elements("Enumerator"))
						{
							var textID = GetString(enumerator, "TextID");
							if (textID != null)
								_eventCategories[textID] = GetTextKey("SYSLOG_CATEGORIES_" + textID);
						}

					if (type.Equals("DataTypes"))
						foreach (var enumerator in enumeration.Elements("Enumerator"))
						{
							var textID = GetString(enumerator, "TextID");
							if (textID == null)
								continue;
							var id = GetUint(enumerator, "ID");
							if (id != null)
								_eventDataTypes[(ushort)id] = GetDataFormatter(textID);

						}

					if (type.Equals("ChangeSource"))
						foreach (var enumerator in enumeration.Elements("Enumerator"))
						{
							// When TextID is absent, the key becomes the bare prefix, which does
							// not parse as a TextKey and falls back to SYSLOG_CATEGORIES_INFO. The
							// entry is still stored.
							var textKey =
								GetTextKey("SYSLOG_CHANGESOURCE_" + GetString(enumerator, "TextID"));
							var id = GetUint(enumerator, "ID");
							if (id != null)
								_eventChangeSources[(ushort)id] = textKey;
						}

					if (type.Equals("SystemWarnings"))
						foreach (var enumerator in enumeration.Elements("Enumerator"))
						{
							var textKey =
								GetTextKey("SYSLOG_SYSTEMWARNINGS_" + GetString(enumerator, "TextID"));
							var id = GetUint(enumerator, "ID");
							if (id != null)
								_eventTypes[id.Value] = new LogEventType(textKey, TextKey.SYSLOG_CATEGORIES_WARNING);
						}

					if (type.Equals("SystemErrors"))
						foreach (var enumerator in enumeration.Elements("Enumerator"))
						{
							var textKey =
								GetTextKey("SYSLOG_SYSTEMERRORS_" + GetString(enumerator, "TextID"));
							var id = GetUint(enumerator, "ID");
							if (id != null)
								_eventTypes[id.Value] = new LogEventType(textKey, TextKey.SYSLOG_CATEGORIES_ERROR);
						}
				}
			}

			// The default and debug types are built after the enumerations pass, because
			// GetTextKeyForCategory reads _eventCategories. Built earlier, they would always fall
			// back to SYSLOG_CATEGORIES_INFO.
			DefaultEventType = new LogEventType(TextKey.SYSLOG_SYSTEMEVENTS_02_02_02,
				GetTextKeyForCategory("NONE"));
			DebugInfoEventType = new LogEventType(TextKey.SYSLOG_CATEGORIES_INFO, GetTextKeyForCategory("DEBUG_INFO"));
			DebugErrorEventType = new LogEventType(TextKey.SYSLOG_CATEGORIES_INFO, GetTextKeyForCategory("DEBUG_ERROR"));

			// Events are read after the SystemWarnings and SystemErrors enumerations, so an Event
			// with the same NumericID overwrites the warning or error type for that ID.
			stream.Position = 0;
			foreach (var element in XDocument.Load(stream).Root.Element("Events").Elements("Event"))
			{
				var nID = GetUint(element, "NumericID");
				if (nID != null)
					_eventTypes[nID.Value] = new LogEventType(GetTextKey(GetString(element, "TextID")),
						GetTextKeyForCategory(GetString(element, "Category")));
			}

			stream.Position = 0;
			foreach (var module in
				XDocument.Load(stream).Root.Element("ModuleIds").Elements("Module"))
			{
				var moduleName = GetString(module, "TextID");
				if (moduleName != null)
					foreach (var scope in module.Elements("Scope"))
					{
						var scopeName = GetString(scope, "TextID");
						if (scopeName != null)
						{
							var nID = GetUint(scope, "NumericID");
							if (nID != null)
								_modules[nID.Value] = moduleName + "." + scopeName;
						}
					}
			}
		}

		string GetString(XElement element, string attribute)
		{
			return (string)element.Attribute(attribute);
		}

		uint? GetUint(XElement element, string attribute)
		{
			return (uint?)element.Attribute(attribute);
		}

		TextKey GetTextKeyForCategory(string category)
		{
			TextKey textKey;
			// A null category, from an Event without a Category attribute, makes TryGetValue throw
			// ArgumentNullException. A null in GetTextKey just fails to parse.
			if (_eventCategories.TryGetValue(category, out textKey))
				return textKey;
			return TextKey.SYSLOG_CATEGORIES_INFO;
		}
		#endregion

		TextKey GetTextKey(string textID)
		{
			TextKey textKey;
			// Any text ID that does not name a TextKey member maps to SYSLOG_CATEGORIES_INFO. That
			// key serves as the general "unknown" value throughout this factory.
			return Enum.TryParse(textID, out textKey) ? textKey : TextKey.SYSLOG_CATEGORIES_INFO;
		}

		/// <summary>Creates a new <see cref="LogEvent"/> object wrapping the firmware log entry based on information like dictionary etc. that is available.</summary>
		/// <param name="entry">The firmware log entry.</param>
		/// <param name="clockTicksPerSecond">Number of ticks per second.</param>
		public LogEvent CreateLogEvent(LogEntry entry, ulong clockTicksPerSecond)
		{
			var type = GetEventType(entry);
			var formatter = GetDataFormatter(entry);
			if (entry.VciId != 0)
			{
				// CaptionTextKey on LogEvent uses this key instead of the event type caption
				// whenever VciId is nonzero, even if the lookup fell back to
				// SYSLOG_CATEGORIES_INFO.
				entry.CustomTextKey = GetVciIdTextKey(entry.VciId);
			}

			if (entry.DataType == (int)LogEntry.DataTypes.DATATYPE_ENUM)
			{
				entry.CustomTypeTextKey = GetEnumTextKey(entry);
			}
			else if (entry.DataType == (int)LogEntry.DataTypes.DATATYPE_DIO)
			{
				entry.CustomTextKeyList.Clear();
				entry.CustomTextKeyList.AddRange(GetDIOTextKeyList(entry));
			}
			else if (entry.DataType == 17 || entry.DataType == 20)
			{
				entry.CustomTypeTextKey = GetNodeReferenceTextKey(entry);
			}
			else if (entry.DataType == (int)LogEntry.DataTypes.DATATYPE_MEASURE_TOOL_NODE_REFERENCE)
			{
				entry.CustomTypeTextKey = GetMeasureToolNodeReferenceModifierKey(entry);
			}

			TextKey source;
			if (!_eventChangeSources.TryGetValue(entry.ParamChgSrc, out source))
				source = TextKey.SYSLOG_CATEGORIES_INFO;
			var module = DefaultModule;
			// DefaultModule is never assigned, so it stays null. An invalid or unknown module ID
			// gives a null Module.
			if (entry.ModuleIdIsValid && !_modules.TryGetValue(entry.ModuleId, out module))
				module = DefaultModule;
			return new LogEvent(entry, clockTicksPerSecond, type, formatter, source, module);
		}

		LogEventType GetEventType(LogEntry entry)
		{
			// The debug error check comes before the debug info check, so an entry flagged as both
			// is treated as an error. Debug entries bypass the event table entirely.
			if (entry.IsDebugLogError)
				return DebugErrorEventType;
			if (entry.IsDebugLogInfo)
				return DebugInfoEventType;
			LogEventType result;
			if (_eventTypes.TryGetValue(entry.EventId, out result))
				return result;
			return DefaultEventType;
		}

		LogEventDataFormatter GetDataFormatter(LogEntry entry)
		{
			// Debug log entries are always formatted as ASCII strings, whatever their DataType.
			if (entry.IsDebugLog)
				return new LogEventDataFormatter(LogEventDataFormatters.StringAscii);

			LogEventDataFormatter result;
			if (_eventDataTypes.TryGetValue(entry.DataType, out result))
				return result;
			return new LogEventDataFormatter(LogEventDataFormatters.None);
		}

		TextKey GetVciIdTextKey(ushort VciId)
		{
			if (_dictionary == null)
				return TextKey.SYSLOG_CATEGORIES_INFO;

			var dictObject = _dictionary.GetObject(VciId);
			if (dictObject == null)
				return TextKey.SYSLOG_CATEGORIES_INFO;

			TextKey textKey;
			// The dictionary TextID is upper-cased and dots become underscores. For example,
			// "Foo.Bar" becomes VCI_FOO_BAR, parsed case-insensitively.
			return Enum.TryParse(string.Format("VCI_{0}", dictObject.TextID.ToUpperInvariant().Replace(".", "_")),
				true, out textKey) ? textKey : TextKey.SYSLOG_CATEGORIES_INFO;
		}

		TextKey GetEnumTextKey(LogEntry entry)
		{
			// Data must hold at least 8 bytes. Bytes 0 to 3 are the enumeration table ID and bytes
			// 4 to 7 are the value, in machine byte order. Shorter data throws ArgumentException.
			var tableID = BitConverter.ToInt32(entry.Data, 0);
			var enumeratorValue = BitConverter.ToInt32(entry.Data, 4);

			if (_dictionary == null)
				return TextKey.SYSLOG_CATEGORIES_INFO;

			return GetEnumTextKey(_dictionary.GetEnumerationSet(tableID), enumeratorValue);
		}

		static TextKey GetEnumTextKey(EnumerationSet enumSet, int value)
		{
			if (enumSet == null)
				return TextKey.SYSLOG_CATEGORIES_INFO;

			string enumSetValue = enumSet.GetValue(value);

			if (string.IsNullOrEmpty(enumSetValue))
				return TextKey.SYSLOG_CATEGORIES_INFO;

			TextKey textKey;
			// Key format: VCI_<SET>_<value>, for example VCI_DIO_MEANING_Active. The enumerator
			// name is used as returned, and the parse ignores case.
			return Enum.TryParse(string.Format("VCI_{0}_{1}", enumSet.TextID.ToUpperInvariant().Replace(".", "_"), enumSetValue), true, out textKey) ?
				textKey : TextKey.SYSLOG_CATEGORIES_INFO;
		}

		TextKey GetEnumTextKey(string enumSetName, int value)
		{
			if (_dictionary == null)
				return TextKey.SYSLOG_CATEGORIES_INFO;

			EnumerationSet enumSet = _dictionary.GetEnumerationSet(enumSetName);
			return GetEnumTextKey(enumSet, value);
		}

		List<TextKey> GetDIOTextKeyList(LogEntry entry)
		{
			List<TextKey> keyList = new List<TextKey>();

			// Needs at least 24 bytes of data. The four DIO fields are read from offsets 8, 12, 16
			// and 20, and list order matches the field order.
			var meaningValue = BitConverter.ToInt32(entry.Data, 8);
			var activeLevelTypeValue = BitConverter.ToInt32(entry.Data, 12);
			var latchedTypeValue = BitConverter.ToInt32(entry.Data, 16);
			var productChangeTypeValue = BitConverter.ToInt32(entry.Data, 20);

			keyList.Add(GetEnumTextKey("DIO_Meaning", meaningValue));
			keyList.Add(GetEnumTextKey("DIO_ActiveLevelType", activeLevelTypeValue));
			keyList.Add(GetEnumTextKey("DIO_Latched_Type", latchedTypeValue));
			keyList.Add(GetEnumTextKey("DIO_Product_Change_Type", productChangeTypeValue));

            return keyList;
		}

		TextKey GetMeasureToolNodeReferenceModifierKey(LogEntry entry)
		{
			TextKey enumKey = TextKey.SYSLOG_CATEGORIES_INFO;
			// Needs at least 16 bytes. The set resource ID is at offset 8 and the index at offset
			// 12. A zero ID breaks into an attached debugger and returns SYSLOG_CATEGORIES_INFO.
			int enumSetResourceId = BitConverter.ToInt32(entry.Data, 8);
			int enumIndex = BitConverter.ToInt32(entry.Data, 12);

			if (enumSetResourceId == 0)
			{
				if (Debugger.IsAttached)
					Debugger.Break();
			}
			else if (_dictionary != null)
			{
				//
				// A valid dictionary enumeration was received. Query the dictionary for the text key.
				//
				enumKey = entry.CustomTypeTextKey = GetEnumTextKey(_dictionary.GetEnumerationSet(enumSetResourceId), enumIndex);
			}

			return enumKey;
		}

		TextKey GetNodeReferenceTextKey(LogEntry entry)
		{
			int resourceID = BitConverter.ToInt32(entry.Data, 0);
			int resourceIndex = BitConverter.ToInt32(entry.Data, 4);
			// This read has no result, but it fails with ArgumentException when the data holds
			// fewer than 12 bytes.
			BitConverter.ToInt32(entry.Data, 8);	// Content type. Not used for node references.

			if (_dictionary == null)
				return TextKey.SYSLOG_CATEGORIES_INFO;

			// A zero resource ID means no reference. A zero ID with a nonzero index breaks into an
			// attached debugger but still returns SYSLOG_CATEGORIES_INFO.
			if (resourceID == 0)
			{
				if (resourceIndex != 0 && Debugger.IsAttached)
				{
					Debugger.Break();
				}
				return TextKey.SYSLOG_CATEGORIES_INFO;
			}

			DictionaryObject resourceObject = _dictionary.GetObject(resourceID);
			if (resourceObject == null)
				return TextKey.SYSLOG_CATEGORIES_INFO;
			TextKey textKey;

			return Enum.TryParse(string.Format("VCI_{0}", resourceObject.TextID.ToUpperInvariant().Replace(".", "_")),
				true, out textKey) ? textKey : TextKey.SYSLOG_CATEGORIES_INFO;
		}

		/// <summary>Creates a log event data formatter for a given named data type.</summary>
		/// <param name="dataType">Name of data type</param>
		/// <returns>The log event data formatter</returns>
		LogEventDataFormatter GetDataFormatter(string dataType)
		{
			switch (dataType)
			{
				case "DATATYPE_NONE":
					return new LogEventDataFormatter(LogEventDataFormatters.None);

				case "DATATYPE_INT32":
					return new LogEventDataFormatter(LogEventDataFormatters.Integer32);

				case "DATATYPE_FLOAT":
					return new LogEventDataFormatter(LogEventDataFormatters.Decimal);

				case "DATATYPE_STRING":
					return new LogEventDataFormatter(LogEventDataFormatters.StringUnicode);

				case "DATATYPE_BOOL":
					return new LogEventDataFormatter(LogEventDataFormatters.Bool);

				case "DATATYPE_INT16":
					return new LogEventDataFormatter(LogEventDataFormatters.Integer16);

				case "DATATYPE_INT32_PAIR":
					return new LogEventDataFormatter(LogEventDataFormatters.Integer32Pair);

				case "DATATYPE_FLOAT_PAIR":
					return new LogEventDataFormatter(LogEventDataFormatters.DecimalPair);

				case "DATATYPE_ENUM":
					return new LogEventDataFormatter(LogEventDataFormatters.Enum);

				case "DATATYPE_ROI_2D":
					return new LogEventDataFormatter(LogEventDataFormatters.Roi2D);

				case "DATATYPE_ROI_PATH":
					return new LogEventDataFormatter(LogEventDataFormatters.RoiPath);

				case "DATATYPE_ROI_BEAD":
					return new LogEventDataFormatter(LogEventDataFormatters.RoiBead);

				case "DATATYPE_UINT32":
					return new LogEventDataFormatter(LogEventDataFormatters.UnsignedInteger32);

				case "DATATYPE_UINT16":
					return new LogEventDataFormatter(LogEventDataFormatters.UnsignedInteger16);

				case "DATATYPE_UINT32_PAIR":
					return new LogEventDataFormatter(LogEventDataFormatters.UnsignedInteger32Pair);

				case "DATATYPE_NODE_REFERENCE":
					return new LogEventDataFormatter(LogEventDataFormatters.NodeReference);

                case "DATATYPE_NODE_REFERENCE_BY_NAME":
                    return new LogEventDataFormatter(LogEventDataFormatters.NodeReferenceByName);

				case "DATATYPE_MEASURE_TOOL_NODE_REFERENCE":
					return new LogEventDataFormatter(LogEventDataFormatters.MeasureToolNodeReference);

				case "DATATYPE_OPERAND_LIST":
					return new LogEventDataFormatter(LogEventDataFormatters.OperandList);

				case "DATATYPE_DIO":
					return new LogEventDataFormatter(LogEventDataFormatters.DIO);

				case "DATATYPE_BYTE_ARRAY":
					return new LogEventDataFormatter(LogEventDataFormatters.None);

				case "DATATYPE_TRANSFORM_SCALED_UNITS":
					return new LogEventDataFormatter(LogEventDataFormatters.TransformScaledUnits);

				case "DATATYPE_PRECISION_DECIMAL_DIGITS":
					return new LogEventDataFormatter(LogEventDataFormatters.PrecisionDecimalDigits);

				default:
					return new LogEventDataFormatter(LogEventDataFormatters.None);
			}
		}
	}

	/// <summary>A log event type.</summary>
	public class LogEventType
	{
		/// <summary>Resource text key of caption.</summary>
		public TextKey CaptionTextKey { get; private set; }

		/// <summary>Resource text key of category.</summary>
		public TextKey CategoryTextKey { get; private set; }

		/// <summary>Creates a new log event type object.</summary>
		/// <param name="captionTextKey">Text key of caption</param>
		/// <param name="categoryTextKey">Text key of category</param>
		public LogEventType(TextKey captionTextKey, TextKey categoryTextKey)
		{
			CaptionTextKey = captionTextKey;
			CategoryTextKey = categoryTextKey;
		}
	}

	/// <summary>
	/// Represents a formatted log event.
	/// </summary>
	public class LogEvent
	{
		#region Encapsulated types and variables

		private LogEntry _Entry;
		private ulong _ClockTicksPerSecond;
		private LogEventType _Type;
		private LogEventDataFormatter _Formatter;
		private TextKey _SourceTextKey;
		private string _Module;

		#endregion

		#region Initialization

		/// <summary>Creates a new log event object.</summary>
		/// <param name="entry">Raw log entry from log entry stream.</param>
		/// <param name="clockTicksPerSecond">Clock ticks per second.</param>
		/// <param name="type">The log event type</param>
		/// <param name="formatter">Formatter for event data</param>
		/// <param name="sourceTextKey">Text key of event change source</param>
		/// <param name="module">Module source name</param>
		public LogEvent(LogEntry entry, ulong clockTicksPerSecond, LogEventType type,
			LogEventDataFormatter formatter, TextKey sourceTextKey, string module)
		{
			_Entry = entry;
			_ClockTicksPerSecond = clockTicksPerSecond;
			_Type = type;
			_Formatter = formatter;
			_SourceTextKey = sourceTextKey;
			_Module = module;
		}

		/// <summary>Serialize entry part to stream.</summary>
		/// <param name="writer">Stream writer</param>
		public void EntryToStream(BinaryWriter writer)
		{
			_Entry.ToStream(writer);
		}

		#endregion
		#region Interface

		/// <summary>
		/// Log event ID. Cannot really be translated into anything more descriptive.
		/// But the event type can be fetched from event control table in firmware.
		/// </summary>
		public uint ID
		{
			get
			{
				return _Entry.EventId;
			}
		}

		/// <summary>
		/// Log entry index. This is the position in the log entry queue of the log entry.
		/// </summary>
		public uint Index
		{
			get
			{
				return _Entry.LogIndex;
			}
		}

		/// <summary>
		/// Boot number in which event occurred.
		/// </summary>
		public uint BootNumber
		{
			get
			{
				return _Entry.BootNumber;
			}
		}

		/// <summary>
		/// Sensor hour count when event was generated.
		/// </summary>
		public uint HourCount
		{
			get
			{
				return _Entry.HourCounter;
			}
		}

		/// <summary>
		/// System time stamp.
		/// </summary>
		public TimeSpan Timestamp
		{
			get
			{
				// A clock rate of zero yields TimeSpan.Zero instead of dividing by zero.
				return SensorTimeConverter.ToTimeSpan(_Entry.TimeStamp, _ClockTicksPerSecond);
			}
		}

		/// <summary>
		/// Log event text string caption resource text key.
		/// </summary>
		public TextKey CaptionTextKey
		{
			get
			{
				// Uses the VCI-resolved caption when the entry has a VCI ID; otherwise the event
				// type caption.
				return _Entry.VciId != 0 ? _Entry.CustomTextKey : _Type.CaptionTextKey;
			}
		}

		/// <summary>
		/// Formatted log event data string, if any. Empty string otherwise.
		/// </summary>
		public string Data
		{
			get
			{
				return _Formatter(_Entry);
			}
		}

		/// <summary>
		/// Log event change source resource text key.
		/// </summary>
		public TextKey SourceTextKey
		{
			get
			{
				return _SourceTextKey;
			}
		}

		/// <summary>
		/// Log event category resource text key.
		/// </summary>
		public TextKey CategoryTextKey
		{
			get
			{
				return _Type.CategoryTextKey;
			}
		}

		/// <summary>
		/// Source tool name. Empty string if there is no source tool.
		/// </summary>
		public string ToolName
		{
			get
			{
				if (_Entry.ToolName == null)
					return string.Empty;
				// ToolName bytes are decoded as UTF-16 and cut at the first null character.
				return LogEventDataFormatters.StringNullTerminated(_Entry.ToolName, Encoding.Unicode);
			}
		}

		/// <summary>
		/// Source tool type resource text key.
		/// </summary>
		public TextKey ToolTypeTextKey
		{
			get
			{
				switch ((LogEntry.ToolTypes)_Entry.ToolType)
				{
					case LogEntry.ToolTypes.SVCUNKNOWN:
						return TextKey.SYSLOG_CATEGORIES_INFO;
					case LogEntry.ToolTypes.SVCSENSOR:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_SENSOR;
					case LogEntry.ToolTypes.SVCTOOLBAR:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_TOOLBAR_TOOL;
					case LogEntry.ToolTypes.SVCTOOLBAREX:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_TOOLBAR_TOOL_EX;
					case LogEntry.ToolTypes.SVCDINPUT:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_D_INPUT;
					case LogEntry.ToolTypes.SVCACQUISITION:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_ACQUISITION;
					case LogEntry.ToolTypes.SVCINPUTVIDEO:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_INPUT_VIDEO;
					case LogEntry.ToolTypes.SVCDSERVER:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_D_SERVER;
					case LogEntry.ToolTypes.SVCDRESULTS:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_RESULTS;
					case LogEntry.ToolTypes.SVCIOTOOL:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_IO_TOOL;
					case LogEntry.ToolTypes.SVCSERIALCONFIG:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_SERIAL_CONFIGURATION;
					case LogEntry.ToolTypes.SVCAPPCONTROL:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_APPLICATION_CONTROL;
					case LogEntry.ToolTypes.SVCSERIALOUT:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_SERIAL_OUTPUT;
					case LogEntry.ToolTypes.SVCEXTVARIABLEIN:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_ETHERNET_EXTERNAL_VARIABLE_INPUT;
					case LogEntry.ToolTypes.SVCDIAGNOSTIC:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_DIAGNOSTIC;
					case LogEntry.ToolTypes.SVCS2CBINBLOB:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_S2C_BINARY_BLOB;
					case LogEntry.ToolTypes.SVCS2CUISTRINGS:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_S2C_UI_STRINGS;
					case LogEntry.ToolTypes.SVCPINTOOL:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_PIN;
					case LogEntry.ToolTypes.SVCDBLOB:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_D_BLOB;
					case LogEntry.ToolTypes.SVCEXTVARIABLEOUT:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_ETHERNET_EXTERNAL_VARIABLE_OUTPUT;
					case LogEntry.ToolTypes.SVCDPHOTOCAPTURE:
						return TextKey.SYSLOG_TOOLTYPES_TOOLTYPE_D_PHOTO_CAPTURE;
					default:
						return TextKey.SYSLOG_CATEGORIES_INFO;
				}
			}
		}

		/// <summary>
		/// Module name (source).
		/// </summary>
		public string Module
		{
			get
			{
				return _Module;
			}
		}

		/// <summary>
		/// The module ID and name if both are specified.
		/// </summary>
		/// <remarks>
		/// Used to put module numbers in the System Log view.
		/// May be obsolete.
		/// </remarks>
		public string ModuleNumberAndName
		{
			get
			{
				if (_Entry.ModuleIdIsValid)
				{
					// Gives, for example, "12 Mod.Scope". Module may be null here, which leaves
					// "12 ".
					return _Entry.ModuleId + " " + this.Module;
				}
				return null;
			}
		}

		/// <summary>
		/// The slot number if specified.
		/// </summary>
		public int? SlotNumber
		{
			get
			{
				if (_Entry.InspectionNumberIsValid)
				{
					return (int)_Entry.InspectionNumber;
				}
				return null;
			}
		}

		public override string ToString()
		{
			// Nullable SlotNumber and an empty ToolName show as empty fields in the joined text.
			return string.Join(", ", Index, HourCount, Timestamp, SourceTextKey,
				ID, SlotNumber, ToolName, ToolTypeTextKey, CaptionTextKey, Data);
		}

		/// <summary>
		/// True if the event is a DebugLog event.
		/// </summary>
		public bool IsDebugLog
		{
			get
			{
				return _Entry.IsDebugLog;
			}
		}

		#endregion
	}

	/// <summary>
	/// Handles export and import of log event lists to and from file.
	/// </summary>
	public static class LogEventSerialization
	{
		#region Interface

		/// <summary>
		/// Export log events to a file.
		/// </summary>
		/// <param name="path">Path to export file</param>
		/// <param name="header">Log event list header information</param>
		/// <param name="eventTable">Event table as XML resource data</param>
		/// <param name="events">Log events</param>
		/// <param name="dictionaryUniqueID">The UniqueID from the dictionary that this log was exported under.</param>
		public static void Export(string path, Header header, byte[] eventTable, IEnumerable<LogEvent> events, string dictionaryUniqueID)
		{
			// The entry size is forced to 340 on export because each entry is written by
			// EntryToStream, and import uses this value to skip padding between entries. If it did
			// not match the written layout, import would drift off record boundaries.
			header.EntrySize = LogEntry.SIZE_BYTES;

			// Create truncates an existing file, so no old trailing bytes remain after the new
			// content.
			using (var stream = File.Create(path))
			{
				using (var writer = new BinaryWriter(stream))
				{
					//
					// Create a table of contents for the log data.
					//
					TOCDataSet toc = new TOCDataSet(PayloadType.NEXTGEN_SYSTEM_LOG, 1);

					//
					// Add the Log Header to the table of contents.
					//
					toc.AddEntry(PayloadType.NEXTGEN_SYSTEM_LOG_HEADER, 1, 0, TOCUtils.StructToBytesXML(header));

					//
					// Add the Event Control Table to the table of contents.
					//
					toc.AddEntry(PayloadType.NEXTGEN_SYSTEM_LOG_EVENT_TABLE, 1, 0, eventTable);

					//
					// Add the Device Dictionary UniqueID to the table of contents.
					//
					toc.AddEntry(PayloadType.NEXTGEN_DEVICE_DICTIONARY_MD5, 1, 0, Encoding.UTF8.GetBytes(dictionaryUniqueID));

					//
					// Add the "event entries", or the actual log data to the table of contents.
					//
					toc.AddEntry(PayloadType.NEXTGEN_SYSTEM_LOG_ENTRIES, 1, 0, GetEvents(events));

					//
					// Write the table of contents to the binary writer.
					//
					toc.Write(writer);
				}
			}
		}

		/// <summary>
		/// Import log events from file.
		/// </summary>
		/// <param name="path">Path to file</param>
		/// <param name="dictionaryFactory">A method that returns a device dictionary that matches the provided Unique ID.</param>
		/// <param name="events">Log events imported from file</param>
		/// <param name="header">Log event list header information imported from file</param>
		public static void Import(
			string path,
			Func<string, DeviceDictionary> dictionaryFactory,
			out List<LogEvent> events,
			out Header header)
		{
			using (FileStream stream = File.OpenRead(path))
			{
				using (BinaryReader reader = new BinaryReader(stream))
				{
					//
					// Read the TOC out of the binary reader.
					//
					TOCDataSet toc = TOCDataSet.Read(reader);

					//
					// Check the expected type.
					//
					if (toc.Header.OverallPayloadType != PayloadType.NEXTGEN_SYSTEM_LOG)
					{
						throw new InvalidDataException("Wrong payload type in stream.");
					}
					//
					// Check the expected version.
					//
					if (toc.Header.OverallPayloadVersion != 1)
					{
						throw new InvalidDataException("Wrong payload version.");
					}

					//
					// Extract the TOC entries.
					//
					try
					{
						// A missing header section is passed as empty bytes. Deserializer failures
						// surface as InvalidDataException.
						header = TOCUtils.BytesXMLToStruct<Header>(toc[PayloadType.NEXTGEN_SYSTEM_LOG_HEADER] ?? new byte[0]);
					}
					catch (InvalidOperationException ex)
					{
						throw new InvalidDataException("Error reading header structure.", ex);
					}
					byte[] eventTable = toc[PayloadType.NEXTGEN_SYSTEM_LOG_EVENT_TABLE] ?? new byte[0];
					string dictionaryUniqueID = "";
					try
					{
						// A missing dictionary section gives an empty ID. The factory delegate
						// receives it and may return null, which the factory tolerates.
						dictionaryUniqueID = Encoding.UTF8.GetString(toc[PayloadType.NEXTGEN_DEVICE_DICTIONARY_MD5] ?? new byte[0]);
					}
					catch (ArgumentException)
					{
						//
						// Invalid dictionary ID data; an empty ID is used.
						//
					}

					DeviceDictionary deviceDictionary = dictionaryFactory(dictionaryUniqueID);

					LogEventFactory factory;
					// The event table stream is disposed after construction. This works because
					// the factory reads it fully in its constructor, even though its docs say the
					// stream must outlive the factory.
					using (MemoryStream eventTableStream = new MemoryStream(eventTable))
					{
						try
						{
							factory = new LogEventFactory(eventTableStream, deviceDictionary);
						}
						catch (XmlException ex)
						{
							throw new InvalidDataException("Could not parse event table", ex);
						}
					}
					// Header must already be read, since ParseEvents uses its ClockTicksPerSecond
					// and EntrySize.
					events = ParseEvents(header, factory, toc[PayloadType.NEXTGEN_SYSTEM_LOG_ENTRIES] ?? new byte[0]);
				}
			}
		}

		#endregion
		#region Helpers

		/// <summary>File header.</summary>
		public class Header
		{
			/// <summary>Time of save.</summary>
			public DateTime SaveTime { get; set; }

			/// <summary>Log entry size at time of save.</summary>
			public int EntrySize { get; set; }

			/// <summary>Boot number at time of save.</summary>
			public uint BootNumber { get; set; }

			/// <summary>Hour count at time of save.</summary>
			public uint HourCount { get; set; }

			/// <summary>
			/// Up-time at time of save.
			/// </summary>
			[XmlIgnore]
			public TimeSpan UpTime
			{
				get
				{
					return new TimeSpan(UpTimeTicks);
				}
				set
				{
					UpTimeTicks = value.Ticks;
				}
			}

			/// <summary>
			/// Up-time at time of save in ticks. This is for XML serialization only. Owing to XmlSerializer limitations.
			/// </summary>
			[EditorBrowsable(EditorBrowsableState.Never)]
			[Browsable(false)]
			public long UpTimeTicks { get; set; }

			/// <summary>Clock ticks per second.</summary>
			public ulong ClockTicksPerSecond { get; set; }

			/// <summary>Sensor name.</summary>
			public string SensorName { get; set; }

			/// <summary>Sensor IP address. Null if not assigned.</summary>
			[XmlIgnore]
			public IPv4Address IPAddress
			{
				get
				{
					IPv4Address ipAddress;
					if (IPv4Address.TryParse(this.IPAddressText, out ipAddress))
						return ipAddress;
					return null;
				}
				set
				{
					// A null value throws NullReferenceException. The getter returns null when the
					// text does not parse.
					this.IPAddressText = value.Text;
				}
			}

			/// <summary>Sensor IP address. Empty string if address is not assigned. This is for XML serialization only. Owing to XmlSerializer limitations.</summary>
			[EditorBrowsable(EditorBrowsableState.Never)]
			[Browsable(false)]
			public string IPAddressText { get; set; }

			/// <summary>Sensor MAC address. Empty address if not assigned.</summary>
			[XmlIgnore]
			public MACAddress MACAddress
			{
				get
				{
					return MACAddress.FromString(MACAddressText);
				}
				set
				{
					this.MACAddressText = value.Text;
				}
			}

			/// <summary>Sensor MAC address. Empty string if address is empty. This is for XML serialization only. Owing to XmlSerializer limitations.</summary>
			[EditorBrowsable(EditorBrowsableState.Never)]
			[Browsable(false)]
			public string MACAddressText { get; set; }
		}

		static byte[] GetEvents(IEnumerable<LogEvent> events)
		{
			using (MemoryStream memStream = new MemoryStream())
			{
				using (System.IO.BinaryWriter writer = new BinaryWriter(memStream))
				{
					foreach (LogEvent logEvent in events)
					{
						logEvent.EntryToStream(writer);
					}
				}
				// ToArray is called after the writer is disposed, which flushes it. MemoryStream
				// still allows ToArray once closed.
				return memStream.ToArray();
			}
		}

		static List<LogEvent> ParseEvents(Header header, LogEventFactory factory, byte[] data)
		{
			List<LogEvent> events = new List<LogEvent>();
			using (MemoryStream memStream = new MemoryStream(data))
			{
				using (BinaryReader reader = new BinaryReader(memStream))
				{
					// Reads fixed-size 340-byte entries while a whole entry remains; a trailing
					// partial entry is ignored. After each entry, header.EntrySize - 340 bytes are
					// skipped, so a file saved with a larger entry size, such as 360, still parses
					// by discarding 20 bytes per record.
					while (reader.BaseStream.Position + LogEntry.SIZE_BYTES <= reader.BaseStream.Length)
					{
						LogEntry entry = new LogEntry();
						entry.FromStream(reader);
						LogEvent logEvent = factory.CreateLogEvent(entry, header.ClockTicksPerSecond);
						events.Add(logEvent);
						reader.ReadBytes(header.EntrySize - LogEntry.SIZE_BYTES);
					}
				}
			}
			return events;
		}

		#endregion
	}

	/// <summary>
	/// Represents a sensor time span.
	/// </summary>
	public static class SensorTimeConverter
	{
		#region Interface

		/// <summary>
		/// Converts ticks to a .NET time span.
		/// </summary>
		/// <param name="ticks">Number of sensor clock ticks</param>
		/// <param name="ticksPerSecond">Ticks per second</param>
		/// <returns>Corresponding time span</returns>
		public static TimeSpan ToTimeSpan(ulong ticks, ulong ticksPerSecond)
		{
			if (ticksPerSecond == 0)
			{
				return TimeSpan.Zero;
			}
			else
			{
				// The value is converted via double, so very large tick counts lose precision. For
				// example, 2,000,000 ticks at 1,000,000 per second gives 20,000,000 .NET ticks,
				// which is 2 seconds.
				return TimeSpan.FromTicks((long)((double)ticks / (double)ticksPerSecond * TimeSpan.TicksPerSecond));
			}
		}

		#endregion
	}
}
