/*
 * Records changes to scope pins as timestamped snapshots of a shared bit map and streams them to
 * one TCP viewer on the loopback address. All state is static, and one lock guards the event list,
 * the map and the event counter between AddEvent and the timer. StartServer listens on the first
 * free port of four, and each accepted viewer first receives a table of contents. After that, a
 * one-shot 100 ms timer sends all queued events, and each send completion rearms the timer. A
 * closed connection clears the socket, stops the timer and waits for a new viewer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Timers;

namespace BelveTor.Model.ScopeServer
{
    public class ScopeServer
    {
        // Packets are just captured events
        // At least one packet is sent every default interval

        [StructLayout(LayoutKind.Explicit)]
        public struct TableofContents
        {
            // TOC (table of content)
            // Table of content contains information about the timer and which
            // scopes will be available through this programs lifetime
            // This data does not change throughout connection life
            [FieldOffset(0)]
            public uint Version; // LSB is Revision, MSB Major Version
            /// <summary>
            /// With explicit layout the 8-byte tick rate sits right after the 4-byte Version, with
            /// no alignment padding, so TotalScopeGroups lands at 12.
            /// </summary>
            [FieldOffset(4)]
            public UInt64 ClockTicksPerSecond;
            [FieldOffset(12)]
            public uint TotalScopeGroups;
        };

        [StructLayout(LayoutKind.Explicit)]
        public struct CapturedEvent
        {
            [FieldOffset(0)]
            public uint EventIndex; // incremental event index, unique
            /// <summary>
            /// EventIndex and TimeStampTicks fill the first 12 bytes, which is the 12 in the
            /// per-event size 12 + MAXIMUM_CHANNEL_BYTES used for buffers and packets.
            /// </summary>
            [FieldOffset(4)]
            public UInt64 TimeStampTicks; // time based on native 64 bits
            /// <summary>
            /// On the wire only the map's bytes follow the header; the array reference itself is
            /// never serialized. A reference must sit on a pointer-size boundary, so it is at 16:
            /// at 12 the type fails to load in a 64-bit process.
            /// </summary>
            [FieldOffset(16)]
            public byte[] EventMap;

            /// <summary>
            /// Takes a copy of the map, so later pin changes to the shared map do not alter events
            /// already queued; the source must hold at least MAXIMUM_CHANNEL_BYTES bytes.
            /// </summary>
            public CapturedEvent(uint eventIndex, UInt64 timeStampTicks, byte[] currentEventMap)
            {
                EventIndex = eventIndex;
                TimeStampTicks = timeStampTicks;
                EventMap = new byte[Scope.MAXIMUM_CHANNEL_BYTES];
                Array.Copy(currentEventMap, EventMap, Scope.MAXIMUM_CHANNEL_BYTES);
            }
        
        };

        private static readonly int MAXIMUM_CAPTURED_EVENTS;
        private static readonly int MAXIMUM_TX_BUFFER_SIZE_BYTES;
        private static readonly int MAXIMUM_RX_BUFFER_SIZE_BYTES;
        private static readonly byte[] _CurrentEventMap;
        private static readonly Stopwatch _ElapsedTimeStopWatch;
        /// <summary>
        /// Held by AddEvent and OnTXTimerElapsed, so a pin change can't run while the queue is
        /// being serialized and cleared.
        /// </summary>
        private static object _IncomingEventsLock;
        private static List<CapturedEvent> _CapturedEvents;
        private static byte[] _TXBuffer;
        private static MemoryStream _TXStream;
        private static BinaryWriter _TXWriter;
        private static byte[] _RXBuffer;

        private static TcpListener _TCPListener;
        private static Socket _TCPSocket;
        private static System.Timers.Timer _TXTimer;
        private static UInt32 EventIndex;

        static ScopeServer() 
        {
            MAXIMUM_CAPTURED_EVENTS = 5000;
            // Room for a full queue of 5000 events at 12 bytes each plus the map, with 100 extra
            // bytes for the packet's count and size fields or the table of contents.
            MAXIMUM_TX_BUFFER_SIZE_BYTES = 100 + MAXIMUM_CAPTURED_EVENTS * (12 + Scope.MAXIMUM_CHANNEL_BYTES);
            // Only one byte is ever requested at a time; reads serve just to notice when the
            // viewer closes.
            MAXIMUM_RX_BUFFER_SIZE_BYTES = 10;
            _CurrentEventMap = new byte[Scope.MAXIMUM_CHANNEL_BYTES];
            _IncomingEventsLock = new Object();
            _CapturedEvents = new List<CapturedEvent>();
            _TXBuffer = new byte[MAXIMUM_TX_BUFFER_SIZE_BYTES];
            _RXBuffer = new byte[MAXIMUM_RX_BUFFER_SIZE_BYTES];
            _TCPListener = null;
            _TCPSocket = null;
            _TXTimer = new System.Timers.Timer();
            EventIndex = 0;
            
            for (int i=0; i < Scope.MAXIMUM_CHANNEL_BYTES; ++i)
            {
                _CurrentEventMap[i] = 0;
            }

            // The stream wraps the fixed buffer, so it can't grow; writes past
            // MAXIMUM_TX_BUFFER_SIZE_BYTES throw instead of reallocating.
            _TXStream = new MemoryStream(_TXBuffer);
            _TXWriter = new BinaryWriter(_TXStream);
                    
            // General timer to scopes
            _TXTimer.Enabled = false;
            // Disabled for now; the 100 ms interval is set once the table of contents has been
            // sent.
            _TXTimer.Interval = 1000; // initial not used timer
            _TXTimer.Elapsed += new ElapsedEventHandler(OnTXTimerElapsed);

            // Top scope timer.
            _ElapsedTimeStopWatch = Stopwatch.StartNew();

        }

        /// <summary>
        /// Tries ports 38529 to 38532 in order. Start throws if a port is taken, and the loop then
        /// moves on to the next one. It returns false if all four fail.
        /// </summary>
        public static bool StartServer()
        {
            // Decide which port to use
            _TCPSocket = null;

            int i = 0;
            bool socketReady = false;

            for (; i < 4; ++i)
            {
                try
                {
                    _TCPListener = new TcpListener(IPAddress.Parse("127.0.0.1"), 38529 + i);
                    _TCPListener.Start();
                    _TCPListener.BeginAcceptSocket(new AsyncCallback(OnAcceptSocketCallback), _TCPListener);
                    socketReady = true;
                }
                catch (Exception)
                {
                    continue;
                }
                break;
            }

            // The loop reaches 4 only when every attempt threw; a success breaks out earlier.
            if (i == 4)
            {
                return false;
            }
            
            return socketReady;
        }

        /// <summary>
        /// Must follow a successful StartServer, since it stops _TCPListener. Clearing the socket
        /// first makes the timer skip sending and keeps the receive callback from re-arming an
        /// accept.
        /// </summary>
        public static void StopServer()
        {
            _TCPSocket = null;
            _TCPListener.Stop();
            _TXTimer.Enabled = false;
        }

        /// <summary>
        /// A true state ORs the pin's mask into its byte and a false one ANDs the clear mask. The
        /// whole map is then queued as a new event with the next index and the current stopwatch
        /// ticks.
        /// </summary>
        public static void AddEvent(ScopeChannel pin)
        {
            lock (_IncomingEventsLock)
            {
                uint currentEventIndex = EventIndex++;
                UInt64 currentTimestampTicks = Convert.ToUInt64(_ElapsedTimeStopWatch.ElapsedTicks);
                {
                    // Update Event map
                    if (pin.State == true)
                    {
                        _CurrentEventMap[pin.ByteIndex] |= pin.BitMaskOR; 
                    }
                    else
                    {
                        _CurrentEventMap[pin.ByteIndex] &= pin.BitMaskAND;
                    }

                    // update Capture list            
                    _CapturedEvents.Add(new CapturedEvent(currentEventIndex, currentTimestampTicks, _CurrentEventMap));

                    // Drops the oldest events so no more than 5000 stay queued; at 5001 events,
                    // RemoveRange(0, 1) removes the first.
                    if (_CapturedEvents.Count > MAXIMUM_CAPTURED_EVENTS)
                        _CapturedEvents.RemoveRange(0, _CapturedEvents.Count - MAXIMUM_CAPTURED_EVENTS);
                }
                
            }            
        }

        // Async functions for tcp server

        private static void OnAcceptSocketCallback(IAsyncResult ar)
        {
            // EndAcceptSocket throws ObjectDisposedException when StopServer closed the listener.
            try
            {
                _TCPSocket = ((TcpListener)ar.AsyncState).EndAcceptSocket(ar);
            }
            catch (ObjectDisposedException)
            {
                // StopServer closed the listener while this accept was pending.
                return;
            }
            // Writes the table of contents from the start of the shared transmit buffer, and the
            // stream's position afterwards gives the byte count to send.
            _TXStream.Position = 0;

            Scope.TableOfContentsToString(_TXWriter, Stopwatch.Frequency);
            // A single-byte receive is kept pending to find out when the viewer disconnects.
            _TCPSocket.BeginReceive(_RXBuffer, 0, 1, SocketFlags.None, new AsyncCallback(OnSocketReceiveBufferCallback), _TCPSocket);
            _TCPSocket.BeginSend(_TXBuffer, 0, Convert.ToInt32(_TXStream.Position), SocketFlags.None, new AsyncCallback(OnSocketSendTOCCallback), _TCPSocket);
        }

        private static void OnSocketSendTOCCallback(IAsyncResult ar)
        {
            if (((Socket)ar.AsyncState).Connected == false) 
            {
                _TCPSocket = null;
                _TXTimer.Enabled = false;
                _TCPListener.BeginAcceptSocket(new AsyncCallback(OnAcceptSocketCallback), _TCPListener);
            }
            else
            {
                // Data sending starts only after the table of contents has gone out, one tick
                // after it.
                _TXTimer.Interval = 100; // 100 milliseconds;
                _TXTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Each completed data send schedules the next tick, so packets go out 100 ms apart and
        /// never overlap.
        /// </summary>
        private static void OnSocketSendDataCallback(IAsyncResult ar)
        {
            if (((Socket)ar.AsyncState).Connected == false) 
            {
                _TCPSocket = null;
                _TXTimer.Enabled = false;
                _TCPListener.BeginAcceptSocket(new AsyncCallback(OnAcceptSocketCallback), _TCPListener);
            }
            else
            {
                _TXTimer.Interval = 100; // 100 milliseconds;
                _TXTimer.Enabled = true;
            }
        }

        private static void OnSocketReceiveBufferCallback(IAsyncResult ar)
        {
            // The receive ends with 0 bytes, or an error, when the viewer has closed. A viewer
            // that StopServer let go is no longer the server's, so no accept follows it.
            int received = 0;
            try
            {
                received = ((Socket)ar.AsyncState).EndReceive(ar);
            }
            catch (Exception)
            {
            }
            // A stale socket from an earlier viewer or from StopServer does not match _TCPSocket,
            // so it cannot start another accept.
            if (received == 0 && (Socket)ar.AsyncState == _TCPSocket) 
            {
                _TCPSocket = null;
                _TXTimer.Enabled = false;
                _TCPListener.BeginAcceptSocket(new AsyncCallback(OnAcceptSocketCallback), _TCPListener);
            }
        }

        private static void OnTXTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Disabled first so the timer fires once per send cycle; a send callback re-enables
            // it.
            _TXTimer.Enabled = false;
            if (_TCPSocket == null) 
                return;
            lock (_IncomingEventsLock)
            {
                // First item in output stream is EventIndex , then Timestamp, finally EventMap

                if (_CapturedEvents.Count <= 0) // we need at least to report one packet
                {
                    // When no pin changed, a heartbeat event with the current map is sent so the
                    // viewer still gets a packet every cycle.
                    _CapturedEvents.Add(new CapturedEvent(EventIndex++, Convert.ToUInt64(_ElapsedTimeStopWatch.ElapsedTicks), _CurrentEventMap));            
                }

                _TXStream.Position = 0;
                // The packet starts with the event count and the payload byte size. With 8 map
                // bytes, 3 events give 3 × 20 = 60 payload bytes and 68 bytes in all.
                _TXWriter.Write(Convert.ToUInt32(_CapturedEvents.Count));
                _TXWriter.Write(Convert.ToUInt32(_CapturedEvents.Count * (12 + Scope.MAXIMUM_CHANNEL_BYTES)));
                for (int i = 0; i < _CapturedEvents.Count; ++i)
                {
                    _TXWriter.Write(_CapturedEvents[i].EventIndex);
                    _TXWriter.Write(_CapturedEvents[i].TimeStampTicks);
                    _TXWriter.Write(_CapturedEvents[i].EventMap,0,Scope.MAXIMUM_CHANNEL_BYTES);
                }
                // Cleared while still locked, so each event is sent exactly once and events added
                // later go into the next packet.
                _CapturedEvents.Clear();

                try
                {
                    // Sends only the bytes written this cycle; if BeginSend throws, the viewer is
                    // dropped and a new accept starts.
                    _TCPSocket.BeginSend(_TXBuffer, 0, Convert.ToInt32(_TXStream.Position), SocketFlags.None, new AsyncCallback(OnSocketSendDataCallback), _TCPSocket);
                }
                catch (Exception)
                {
                    _TCPSocket = null;
                    _TXTimer.Enabled = false;
                    _TCPListener.BeginAcceptSocket(new AsyncCallback(OnAcceptSocketCallback), _TCPListener);
                }
            }
        }
    }
}
