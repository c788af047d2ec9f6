/*
 * A plain TCP listener on loopback acts as the sensor. A CommandChannel connects to it, and a
 * LayoutDictionaryService on that channel sends its read request. The test answers that request
 * and checks the dictionary event. It then starts a receive that gets no data and expects the
 * channel to report the connection as lost.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BelveTor.Model;
using BelveTor.Model.ScopeServer;
using BelveTor.Services;
using Xunit;

namespace BelveTor.Tests
{
    public class LayoutResourceTests
    {
        // Layout download: the object-model read over the command channel is answered from the
        // embedded LayoutManager.xml, which parses into an available layout dictionary.
        [Fact]
        public void ObjectModelRead_AnswersWithTheEmbeddedLayoutDictionary()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // connecting.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var channel = new CommandChannel("Layout test", Scope.CommandChannel);
            var connected = new ManualResetEventSlim();
            var answered = new ManualResetEventSlim();
            var lost = new ManualResetEventSlim();
            LayoutDictionaryServiceEventArgs result = null;
            // The handler is attached before StartThread so that the CONNECTED and CONNECTION_LOST
            // events cannot be missed.
            channel.PortStateEvent += (s, e) => { if (e.EventType == ChannelStateType.CONNECTED) connected.Set(); if (e.EventType == ChannelStateType.CONNECTION_LOST) lost.Set(); };
            channel.StartThread();
            try
            {
                channel.OpenConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, ChannelConstants.CONNECT_TIMED_OUT_MSEC);
                using (Socket sensor = listener.AcceptSocket())
                {
                    Assert.True(connected.Wait(5000));
                    var service = new LayoutDictionaryService(channel);
                    service.DictionaryEvent += (s, e) => { result = e; answered.Set(); };
                    service.StartService();

                    var request = new byte[64];
                    sensor.ReceiveTimeout = 5000;
                    int count = sensor.Receive(request);
                    Assert.Equal("read Sensor.Info.ObjectModel\r\n", Encoding.ASCII.GetString(request, 0, count));
                    // The body sent here, "<LayoutManager/>", does not contain "<LayoutManager>",
                    // so the SourceXml assertion below only passes if the dictionary was built
                    // from other XML than this reply.
                    sensor.Send(Encoding.ASCII.GetBytes("OK\r\n<LayoutManager/>\r\n"));

                    Assert.True(answered.Wait(5000));
                    Assert.Equal(LayoutDictionaryServiceEventType.LAYOUT_AVAILABLE, result.EventType);
                    Assert.NotNull(result.LayoutDictionary);
                    Assert.Contains("<LayoutManager>", result.LayoutDictionary.SourceXml);
                    Assert.Null(result.LayoutDictionary.LookupLayoutSet("Sensor"));
                    service.StopService();

                    // A reply that does not come in time ends the receive and the connection.
                    channel.StartReceivingData(new byte[64], 64, 0, -1, 200, 200);
                    Assert.True(lost.Wait(5000));
                }
            }
            finally
            {
                // Stopping the channel's thread in finally keeps it from outliving a failed
                // assertion.
                channel.StopThread();
                listener.Stop();
            }
        }
    }
}
