// Stand-in for the sensor's remote screen channel (TCP 32300, iVu remote session): it sends the
// screen (export header 85 and the screen buffer), takes cursor (import header 80) and key (90)
// events, answering a press, a release or a key with the screen again, and ends a session with a kick-off (86, the
// reason as payload instance) when another client opens the channel.
using System;
using System.Collections.Generic;
using System.Net.Sockets;

using BelveTor.Model.Common;
using BelveTor.Model.MemoryCore;

namespace BelveTor.Stubs
{
    public class StubScreenPort
    {
        public static readonly int PORT = 32300;

        private const ushort CURSOR_MOVE = 2;

        /// <summary>The screen buffer's size: a 320 x 240 screen, one byte per pixel.</summary>
        public static readonly int SCREEN_SIZE_BYTES = 320 * 240;

        private static readonly object _SessionLock = new object();
        private static readonly Dictionary<SensorStub, StubScreenPort> _Sessions = new Dictionary<SensorStub, StubScreenPort>();

        private readonly SensorStub _Sensor;
        private Socket _Socket;

        public StubScreenPort(SensorStub sensor)
        {
            _Sensor = sensor;
        }

        /// <summary>
        /// Kicks off the session before (one remote session at a time), sends the screen, then
        /// answers the client's events until it closes the channel.
        /// </summary>
        public void Serve(Socket socket)
        {
            _Socket = socket;
            lock (_SessionLock)
            {
                StubScreenPort previous;
                if (_Sessions.TryGetValue(_Sensor, out previous))
                    previous.Kickoff((uint)DeviceStatus.KickoffReasonType.KICK_OFF_REQUEST_FROM_REMOTE_GUI_FORCED);
                _Sessions[_Sensor] = this;
            }

            SendScreen();
            byte[] header;
            while ((header = SensorStub.ReadExactly(socket, StandardImportHeader.HEADER_SIZE_BYTES)) != null)
            {
                ushort payloadType = BitConverter.ToUInt16(header, 30);
                if (payloadType == StandardImportHeader.IMPORT_HEADER_REMOTE_SESSION_CURSOR_EVENT)
                {
                    // A press or a release changes the screen; the moves the client sends after
                    // each screen while the cursor is down are only taken.
                    ushort cursorEvent = BitConverter.ToUInt16(header, 40);
                    _Sensor.AddScreenEvent(string.Format("cursor {0} {1},{2}", cursorEvent, BitConverter.ToUInt16(header, 42), BitConverter.ToUInt16(header, 44)));
                    if (cursorEvent != CURSOR_MOVE)
                        SendScreen();
                }
                else if (payloadType == StandardImportHeader.IMPORT_HEADER_REMOTE_SESSION_KEYBOARD_EVENT)
                {
                    _Sensor.AddScreenEvent("key " + BitConverter.ToUInt16(header, 40));
                    SendScreen();
                }
            }
        }

        /// <summary>Kicks off the stand-in's open screen session, if any.</summary>
        public static void Kickoff(SensorStub sensor, uint reason)
        {
            StubScreenPort session;
            lock (_SessionLock)
            {
                if (!_Sessions.TryGetValue(sensor, out session))
                    return;
            }
            session.Kickoff(reason);
        }

        /// <summary>Ends the session with a kick-off notice carrying the reason.</summary>
        public void Kickoff(uint reason)
        {
            Send(SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_REMOTE_SESSION_KICKOFF, reason));
        }

        /// <summary>The screen: a gray level per pixel, raised by one for each event taken.</summary>
        private void SendScreen()
        {
            byte[] screen = new byte[SCREEN_SIZE_BYTES];
            byte level = (byte)(0x40 + _Sensor.ScreenEvents.Count);
            for (int i = 0; i < screen.Length; i++)
                screen[i] = level;
            Send(SensorStub.ExportFrame(StandardExportHeader.PAYLOAD_TYPE_IVU_SCREEN_UPDATE, 0, screen));
        }

        private void Send(byte[] frame)
        {
            try
            {
                lock (_Socket)
                    _Socket.Send(frame);
            }
            catch (Exception)
            {
                // The client went away; the channel ends on its own thread.
            }
        }
    }
}
