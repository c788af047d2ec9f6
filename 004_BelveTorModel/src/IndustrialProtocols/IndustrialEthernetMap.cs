using System.Collections.Generic;
using System.IO;

namespace BelveTor.Model.IndustrialProtocols
{
	using BelveTor.Model.DataExport;
	using BelveTor.Model.MemoryCore;
	using BelveTor.Model.Values;

	/// <summary>
	/// Local copy of the industrial Ethernet channel map, read from the bytes of its ByteArrayValue.
	/// </summary>
	public class IndustrialEthernetMap
	{
		/// <summary>
		/// Protocol code of a channel definition header, kept as the sensor sends it.
		/// </summary>
		public enum ChannelProtocolType : ushort
		{
		}

		private readonly ChannelDefinitionHeader _ChannelDefinitionHeader = new ChannelDefinitionHeader();
		private List<ChannelEntry> _channelEntrylist = new List<ChannelEntry>();

		/// <summary>
		/// The map is read through FromStream; the value it comes from is not kept.
		/// </summary>
		public IndustrialEthernetMap(ByteArrayValue industrialEthernetMapDataValue)
		{
		}

		/// <summary>
		/// Set by callers while the map's value has pending local changes; a completed load clears it.
		/// </summary>
		public bool IsMapChanged { get; set; }

		/// <summary>
		/// Reads the channel definition header and, for the industrial Ethernet family, the output
		/// channel entries. Returns false when the header or the entries do not fit in the stream.
		/// </summary>
		public bool FromStream(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);

			if (!_ChannelDefinitionHeader.FromStream(reader))
			{
				return false;
			}
			if (_ChannelDefinitionHeader.ChannelFamily == ChannelFamily.INDUSTRIAL_ETHERNET)
			{
				ChannelSectionInfo outputs = _ChannelDefinitionHeader.Outputs;

				reader.BaseStream.Position = outputs.PayloadInfo.OffsetBytes;
				if (reader.BaseStream.Length - reader.BaseStream.Position < (long) (ulong) outputs.PayloadInfo.SizeBytes)
				{
					return false;
				}

				_channelEntrylist = new List<ChannelEntry>();
				for (int i = 0; i < (long) (ulong) outputs.ChannelEntriesTotal; i++)
				{
					ChannelEntry entry = new ChannelEntry();
					entry.FromStream(reader);
					_channelEntrylist.Add(entry);
				}
			}
			IsMapChanged = false;

			return true;
		}
	}
}
