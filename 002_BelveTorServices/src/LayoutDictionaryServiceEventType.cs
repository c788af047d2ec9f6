using System.Net.Sockets;
using System.Runtime.CompilerServices;

using log4net;


namespace BelveTor.Services
{
	#region LayoutDictionaryServiceEventType

	//
	// LayoutAvailable:		This layout is understood, and can be used with the current sensor, with the current product feature option.
	// LayoutParseFailed:	This layout is not understood by this software revision.
	// LayoutUnavailable:	The layout is unknown and was never understood by this software. (i.e. the Capture Card is not present, so 
	//						software revisions that include this capture cards layout would be understood, but it is not).
	//	

	public enum LayoutDictionaryServiceEventType
	{
		/// <summary>
		/// Result of looking up a capture layout, as described above.
		/// </summary>
		LAYOUT_AVAILABLE = 0,
		LAYOUT_PARSE_FAILED = 1,
		LAYOUT_UNAVAILABLE = 2
	}
	#endregion
}
