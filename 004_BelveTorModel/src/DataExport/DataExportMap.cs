/*
 * Keeps the list of data export channel entries and moves it between a binary stream and the
 * sensor. FromStream parses a header and its entries only on the initial load, and it is skipped
 * afterwards or while local edits are pending. ToStream writes the header and a capped number of
 * entries. ToSensor wraps ToStream and pushes the bytes through the ByteArrayValue, whose
 * completion event reports failures and sets IsSendRequestCompleted. The IsMapChanged flag ties
 * these together: it blocks reloads, adds a warning on close, and is cleared on load and on send.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Diagnostics;

namespace BelveTor.Model.DataExport
{
	using BelveTor.Model.ErrorHandling;
	using BelveTor.Model.CloseInterrupt;
	using BelveTor.Model.Values;
	using BelveTor.Model.MemoryCore;

	public class DataExportMap : INotifyPropertyChanged
	{
		/// <summary>
		/// Replaced, not just cleared, by FromStream and ToStream, so a list obtained earlier
		/// through ChannelEntrylist may no longer be the current one.
		/// </summary>
		private List<ChannelEntry> _channelEntrylist;
        private ChannelDefinitionHeader _ChannelDefinitionHeader = new ChannelDefinitionHeader();
        /// <summary>
        /// Stays true until the first parse that gets past the header; after that, FromStream
        /// returns true without reading anything.
        /// </summary>
        private bool _IsInitialLoad = true;
        /// <summary>
        /// Public; while it is true, FromStream ignores incoming data and a close request gets a
        /// warning.
        /// </summary>
        private bool _IsMapChanged;
	    private byte[] _Inputs;
	    private readonly ByteArrayValue _DataExportMapDataValue;
		private EnumerationValue _DataExportFilterValue;
		private bool _IsSendRequestCompleted;
		#region PropertyChanged Event
		public event PropertyChangedEventHandler PropertyChanged;

		protected void FirePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handlers = PropertyChanged;
			if (handlers != null)
			{
				handlers(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		public List<ChannelEntry> ChannelEntrylist
		{
			get { return _channelEntrylist; }
		}

		public bool IsInitialLoad
		{
			get { return _IsInitialLoad; }
			set
			{
				if (_IsInitialLoad != value)
				{
					_IsInitialLoad = value;
				}
			}
		}

		public bool IsMapChanged
		{
			get { return _IsMapChanged; }
			set
			{
				if (_IsMapChanged != value)
				{
					_IsMapChanged = value;

				}
			}
		}

		public ByteArrayValue DataExportMapDataValue
		{
			get { return _DataExportMapDataValue; }
		}

		/// <summary>
		/// Taken from the data value's list limit; it bounds both the number of entries parsed and
		/// the number written.
		/// </summary>
		public uint MaxNumberDataExportEntries
		{
			get { return _DataExportMapDataValue.Limits.MaxListCount; }
		}

		#region Constructor Destructor

		public DataExportMap(ByteArrayValue DataExportMapDataValue, EnumerationValue DataExportFilterValue)
		{
			_DataExportFilterValue = DataExportFilterValue;
			_DataExportMapDataValue = DataExportMapDataValue;
			// The lambda reaches the handler through its first argument rather than capturing
			// this.
			CloseInterruptManager.ConnectionInstance.CloseRequestedWeakSubscribe(this, (t, s, e) => t.ConnectionCloseBlocker_CloseRequested(s, e));
			_DataExportMapDataValue.ClientRequestCompleted += DataExportMapDataValue_ClientRequestCompleted;
			_channelEntrylist = new List<ChannelEntry>();
		}

		#endregion

		#region Public Methods
		//Use this method to determine if Data Export is enabled.
		public bool IsDataExportEnabled()
		{
			// A missing filter value counts as export disabled.
			if (_DataExportFilterValue == null)
			{
				return false;
			}
			// Compares the value's text, so only an exact "Disabled" turns export off.
			return _DataExportFilterValue.ActualValue.ToString() != "Disabled";
		}

        public bool IsToolNameFoundInMap(string toolName)
        {
            if (_channelEntrylist == null)
            {
                return false;
            }

            if (IsDataExportEnabled() == false)
            {
                return false;
            }

            // Only the empty string is caught here; a null name goes on to the loop and matches
            // only entries whose FilterToolName is null.
            if (toolName == "")
            { //No need to do bunch work when toolName is empty
                return false;
            }

            foreach (var entry in _channelEntrylist)
            {
                // Inspection-level entries are skipped, so only entries of other scopes can match
                // by tool name.
                if(entry.EntryScope != ChannelDataScopeType.CHANNEL_DATA_SCOPE_INSPECTION_LEVEL)
                {
                    if (entry.FilterToolName == toolName)
                        return true;
                }
            }

            return false;
        }

        public bool IsInspectionFoundInMap(ushort inspectionSlotNumber)
        {
            if (_channelEntrylist == null)
            {
                return false;
            }

            if (IsDataExportEnabled() == false)
            {
                return false;
            }

            // Unlike the tool-name check, entries of every scope are compared here.
            foreach (var entry in _channelEntrylist)
            {
                if (entry.FilterInspectionSlotNumber == inspectionSlotNumber)
                    return true;
            }

            return false;
        }

        public bool FromStream(Stream stream)
		{
            // After the first load, incoming data is ignored and reported as success.
            if (!_IsInitialLoad)
            {
                return true;
            }
			//Return immediately if channel map was locally changed. This happens if a new inspection was added or removed.
			if (IsMapChanged)
			{
				return true;
			}

			BinaryReader reader = new BinaryReader(stream);

			// A header that fails to parse ends the call before any list or flag changes.
			if (!_ChannelDefinitionHeader.FromStream(reader))
			{
				return false;
			}
            // Other channel families skip entry parsing but still end the initial load and raise
            // the change event below.
            if (_ChannelDefinitionHeader.ChannelFamily == ChannelFamily.DATA_EXPORT_ASCII)
            {
                ChannelSectionInfo inputs = _ChannelDefinitionHeader.Inputs;
                ChannelSectionInfo outputs = _ChannelDefinitionHeader.Outputs;

                long streamLength = reader.BaseStream.Length;
                // Rejects an input payload that runs past the end of the stream. Example: offset
                // 100, size 50, stream length 120 leaves only 20 bytes, so the call returns false.
                if ((long) (ulong) inputs.PayloadInfo.OffsetBytes > streamLength ||
                    streamLength - (long) (ulong) inputs.PayloadInfo.OffsetBytes < (long) (ulong) inputs.PayloadInfo.SizeBytes)
                {
                    return false;
                }

                // Refuses a map with more entries than the list limit before anything is allocated
                // or read.
                if ((long) (ulong) outputs.ChannelEntriesTotal > (long) MaxNumberDataExportEntries)
                {
                    return false;
                }

                _Inputs = new byte[inputs.PayloadInfo.SizeBytes];
                reader.BaseStream.Position = inputs.PayloadInfo.OffsetBytes;
                reader.Read(_Inputs, 0, (int)inputs.PayloadInfo.SizeBytes);

                reader.BaseStream.Position = outputs.PayloadInfo.OffsetBytes;

                // Checked after the seek: the bytes left from the output offset must cover the
                // declared output size.
                if (reader.BaseStream.Length - reader.BaseStream.Position < (long) (ulong) outputs.PayloadInfo.SizeBytes)
                {
                    return false;
                }

                _channelEntrylist.Clear();
                _channelEntrylist = new List<ChannelEntry>();
                // Each ChannelEntry reads itself from the shared reader, so the entries must be
                // laid out back to back from the output offset.
                for (int i = 0; i < (long) (ulong) outputs.ChannelEntriesTotal; i++)
                {
                    ChannelEntry entry = new ChannelEntry();
                    entry.FromStream(reader);
                    _channelEntrylist.Add(entry);
                }

            }
            // Change Tracking mechanism
            IsMapChanged = false;

            // end of initial load
            _IsInitialLoad = false;
            // Raised on every completed load, including one in which no entries were read.
            FirePropertyChanged("DataExportMapEntries");

            return true;
		}

		public bool ToStream(Stream stream, List<ChannelEntry> map)
		{
			if (map == null)
			{
				return false;
			}
			// The given list becomes the current map before anything is written, even if writing
			// later fails.
			_channelEntrylist = map;

			BinaryWriter writer = new BinaryWriter(stream);
			int numEntries = map.Count();
			// Example: 40 entries with a limit of 32 writes a header count of 32 and only the
			// first 32 entries.
			if (numEntries > MaxNumberDataExportEntries)
			{
				numEntries = (int) MaxNumberDataExportEntries;
			}

			if (!_ChannelDefinitionHeader.ToStream(writer, (uint)0, (uint) numEntries))
			{
				return false;
			}
			for (int i = 0; i < numEntries; i++)
			{
				// A null entry writes nothing and calls Debugger.Break.
				if (map[i] != null)
				{
					map[i].ToStream(writer);
				}
				else
				{
					Debugger.Break();
				}
			}
			return true;
		}

		public bool ToSensor(List<ChannelEntry> map)
		{
			MemoryStream stream = new MemoryStream();
			bool bResult = ToStream(stream, map);
			// Cleared whether or not serialisation succeeded.
			IsMapChanged = false;
			if (bResult)
			{
				// Reset before the push so listeners see false until ClientRequestCompleted sets
				// it back to true.
				_IsSendRequestCompleted = false;
				FirePropertyChanged("IsSendRequestCompleted");
				//Set, then push.
				_DataExportMapDataValue.PendingValue = new List<byte>(stream.ToArray());
				_DataExportMapDataValue.PushValueToServer();
			}
			return bResult;
		}

		#endregion

		#region Heartbeat: Close Interrupt Manager and Client Request Handler

		private void ConnectionCloseBlocker_CloseRequested(object sender, CloseRequestedEventArgs e)
		{
			if (IsMapChanged)
			{
				e.Warnings.Add(new CloseWarning(Languages.TextKey.DATAEXPORT_MAP_CONFIGURATION_CHANGED, true));
			}
		}

		void DataExportMapDataValue_ClientRequestCompleted(object sender, ClientRequestCompletedEventArgs e)
		{
			// Any rejection, timeout or failure state registers a runtime error; every completion,
			// success or failure, then marks the send as completed.
			if (e.DataValueState == DataValueState.WRITE_REJECTED_BY_CLIENT ||
				e.DataValueState == DataValueState.WRITE_REJECTED_BY_SERVER ||
				e.DataValueState == DataValueState.WRITE_REJECTED_TIMEOUT ||
				e.DataValueState == DataValueState.EXECUTE_ERROR ||
                e.DataValueState == DataValueState.COMMAND_FAILED)
            {
                RuntimeError.Register(ErrorLocationType.DATA_EXPORT_MAP,
                                      ErrorCodeType.E_DATAEXPORT_MAP_GENERIC_NAK,
                                      "Unable to apply new Data Export settings");
            }

			_IsSendRequestCompleted = true;
			FirePropertyChanged("IsSendRequestCompleted");
		}

		public bool IsSendRequestCompleted
		{
			get { return _IsSendRequestCompleted; }
		}

		#endregion

		/// <summary>
		/// Serialises the current list, clears it, and reloads it through FromStream with the load
		/// flags forced. It then restores those flags and compares the old and new lists byte by
		/// byte.
		/// </summary>
		public bool RoundTripTest()
		{
			MemoryStream stream = new MemoryStream();
			if (!ToStream(stream, ChannelEntrylist))
			{
				return false;
			}
			// ToStream made _channelEntrylist this same list object, so the copy has to be taken
			// before Clear empties it.
			List<ChannelEntry> originalEntries = new List<ChannelEntry>(ChannelEntrylist);
			_channelEntrylist.Clear();

			bool wasInitialLoad = _IsInitialLoad;
			bool wasMapChanged = IsMapChanged;
			// FromStream parses only on an initial load with no pending local change, so both
			// flags are forced here and restored right after.
			_IsInitialLoad = true;
			IsMapChanged = false;
			// Rewinds so the header is read from the start of the bytes just written.
			stream.Position = 0;
			bool loaded = FromStream(stream);
			_IsInitialLoad = wasInitialLoad;
			IsMapChanged = wasMapChanged;
			if (!loaded)
			{
				return false;
			}

			// Compares the serialised contents of both lists.
			if (ChannelEntrylist.Count != originalEntries.Count ||
				!EntriesToBytes(ChannelEntrylist).SequenceEqual(EntriesToBytes(originalEntries)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Skips null entries, the same way ToStream writes nothing for them.
		/// </summary>
		private static byte[] EntriesToBytes(List<ChannelEntry> entries)
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			foreach (ChannelEntry entry in entries)
			{
				if (entry != null)
				{
					entry.ToStream(writer);
				}
			}
			writer.Flush();
			return stream.ToArray();
		}

		/// <summary>
		/// Virtual pass-through to the underlying data value.
		/// </summary>
		public virtual bool RegisterSpecialWriteFinishedHandler(ByteArrayValue.Handler h)
		{
			return _DataExportMapDataValue.RegisterSpecialWriteFinishedHandler(h);
		}
	}
}
