/*
 * Discovers sensors on the local network by broadcasting a short UDP probe from each usable
 * adapter and collecting the replies. The selected adapters feed a chain of derived collections.
 * Adapters that are up, have an address and are not briefly excluded yield IP addresses, and each
 * address yields a bound transmit socket that is closed when its address leaves the chain.
 * Enabling the service opens one receive socket, sends a first probe and starts a timer that
 * expires silent sensors and rebroadcasts on each tick. Replies are parsed in the socket callback
 * and either refresh the descriptor with the same MAC address or add a new one. The same transmit
 * sockets also carry property-change and login requests.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Collections.Generic;

using log4net;

using BelveTor.Model;
using BelveTor.Model.ScopeServer;
using BelveTor.Model.UserProfiles;
using BelveTor.Common.Collections;
using BelveTor.Networking;

using NetworkInterface = BelveTor.Networking.NetworkInterface;


namespace BelveTor.Services
{

   /// <summary>
   /// Public surface: IsEnabled turns discovery on and off, SelectedNetworkInterfaces chooses the
   /// adapters, DiscoveredSensors exposes the results, and LoginResponseReceived reports login
   /// replies.
   /// </summary>
   public class SensorNeighborhoodDiscoveryService : System.ComponentModel.INotifyPropertyChanged
   {
      #region public fields
      
      /// <summary>
      /// category:configuration
      /// </summary>
      public static readonly int DEFAULT_UPDATE_INTERVAL_MSEC = 500;
      /// <summary>
      /// category:configuration
      /// </summary>
      public static readonly int RECEIVE_BUFFER_MAX_LENGTH = 10000;
      public static readonly int MAX_DISCOVERY_PACKET_LENGTH = 1400;

      #endregion


      #region private fields

      /// <summary>
      /// Backing field for IsEnabled. The _ActiveNetworkInterfaces filter reads it through the
      /// property, so it must be updated before that filter is reapplied.
      /// </summary>
      bool _IsEnabled = false;
      /// <summary>
      /// Wraps _ReceiveBuffer itself, so parsing reads exactly the bytes the last receive wrote.
      /// Its Position must be reset to 0 before each parse.
      /// </summary>
      readonly MemoryStream _PacketStream = null;
      readonly BinaryReader _PacketReader = null;
      /// <summary>
      /// Single socket bound to the discovery port on all addresses. It is null while the service
      /// is disabled.
      /// </summary>
      Socket _ReceiveSocket = null;

      /// <summary>
      /// DispatcherTimer, so its Tick handler runs on the dispatcher thread that created the
      /// service rather than on the socket callback thread.
      /// </summary>
      DispatcherTimer _UpdateIntervalTimer = new DispatcherTimer();
      /// <summary>
      /// Destination of every outgoing packet. It also seeds the endpoint argument for receives,
      /// where only a local copy is overwritten.
      /// </summary>
      IPEndPoint _BroadcastEndPointSend = new IPEndPoint(SensorDiscoverySettings.BroadcastAddress, ServicePortAssignments.SensorDiscoveryDefaultPortNum);
      IPEndPoint _BroadcastEndPointReceive = new IPEndPoint(IPAddress.Any, ServicePortAssignments.SensorDiscoveryDefaultPortNum);
      /// <summary>
      /// Sequence number shared by the discovery, set and login packets, so every packet sent by
      /// the service carries a different value until it wraps.
      /// </summary>
      UInt32 _PacketUniqueID = 0;
      /// <summary>
      /// Fixed-size buffer shared by every receive. Only one receive is outstanding at a time,
      /// because the next one starts after the current packet has been parsed.
      /// </summary>
      byte[] _ReceiveBuffer = new byte[RECEIVE_BUFFER_MAX_LENGTH];
      /// <summary>
      /// Optional status sink. Every use is null-checked, so the service runs without one.
      /// </summary>
      ChannelStatus _ChannelStatus = null;

      /// <summary>
      /// Root of the interface chain. Only the SelectedNetworkInterfaces setter adds or removes
      /// entries.
      /// </summary>
      readonly BulkObservableCollection<NetworkInterface> _SelectedNetworkInterfaces = null;
      /// <summary>
      /// Re-evaluated when an interface raises PropertyChanged or when ReapplyFilter is called, for
      /// example after _Error10049List changes.
      /// </summary>
      readonly FilteredBulkObservableCollection<NetworkInterface> _OperationalNetworkInterfaces = null;
      /// <summary>
      /// Evaluated once per item, so it only reflects a change of IsEnabled when the IsEnabled
      /// setter calls ReapplyFilter.
      /// </summary>
      readonly FilteredBulkObservableCollection<NetworkInterface> _ActiveNetworkInterfaces = null;
      /// <summary>
      /// Derived from the operational interfaces, not the enabled ones, so addresses and sockets
      /// exist even while discovery is disabled.
      /// </summary>
      readonly IBulkObservableCollection<IPAddress> _ActiveIPAddresses = null;
      /// <summary>
      /// One bound UDP socket per operational address. Removing an address from the chain removes
      /// its socket, and the bulk-change handler closes it.
      /// </summary>
      readonly IBulkObservableCollection<Socket> _TransmitSockets = null;

      #region error 10049 catching & filtering
      /// <summary>
      /// Interfaces whose bind failed with error 10049. While an interface is listed, the
      /// operational filter drops it, and with it its address and socket.
      /// </summary>
      readonly List<NetworkInterface> _Error10049List = new List<NetworkInterface>();
      #endregion

      /// <summary>
      /// Also used as the lock object, because additions happen on the socket callback thread and
      /// snapshots are taken on the timer thread.
      /// </summary>
      BulkObservableCollection<SensorDescriptor> _DiscoveredSensors = null;
      /// <summary>
      /// Series IDs registered through RegisterSensorSeriesID. Sensors with any other series ID are
      /// marked incompatible.
      /// </summary>
      List<string> _bannerSeriesIDList = new List<string>();
      /// <summary>
      /// Device type codes that still mark a sensor as an iVu sensor when its series ID is not
      /// registered.
      /// </summary>
      List<string> _oldIVuDeviceList = new List<string>();

      /// <summary>
      /// Replaces the device type of every sensor whose series ID is not registered.
      /// </summary>
      private static string UNIDENTIFIED_MODEL = "??";

      // Declare the ostensible logger
      private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);


      #endregion


      #region public constructors
      /// <summary>
      /// Builds the derived collection chain first, so that later changes to the selected
      /// interfaces flow straight through to the transmit sockets. Nothing is sent or received
      /// until IsEnabled is set.
      /// </summary>
      public SensorNeighborhoodDiscoveryService()
      {
         #region initialize collections
         // Initialize the list of all known network interfaces
         _SelectedNetworkInterfaces = new BulkObservableCollection<NetworkInterface>();

         // Initialize the filtered collection which selects Up adapters which are not yet excluded due to 10049 error
         _OperationalNetworkInterfaces = _SelectedNetworkInterfaces.CreateFilteredCopyOnPropertyChanged(
            ni =>
               ni.OperationalStatus == OperationalStatus.Up &&
               ni.IPAddress != null &&
               _Error10049List.Contains(ni) == false
         );

         // Initialze the filtered collection which selects network interfaces that are both Operational and Enabled
         _ActiveNetworkInterfaces = _OperationalNetworkInterfaces.CreateFilteredCopyEvalOnce(
            ni => this.IsEnabled
         );

         // Initialize the collection of IP addresses derived from the active network interfaces (the list of active adapters)
         _ActiveIPAddresses = _OperationalNetworkInterfaces.CreateTransform<IPAddress>(
            ni => IPAddress.Parse(ni.IPAddress.Text),
            (ni, ip) => IPAddress.Parse(ni.IPAddress.Text)
         );

         // Initialize the collection of transmit sockets is a function of the IP addresses (a socket object is created and bound to the associated IP address)
         _TransmitSockets = _ActiveIPAddresses.CreateTransform<Socket>(
            ip => CreateTransmitSocket(ip)
         );
         // Old sockets are closed in this handler. Without it, sockets for vanished addresses
         // would stay bound to their send ports.
         _TransmitSockets.CollectionChangedBulk += TransmitSockets_CollectionChangedBulk;

         _DiscoveredSensors = new BulkObservableCollection<SensorDescriptor>();

         #endregion

         // Fixed-length, non-expandable view over the receive buffer. A parse that reads past
         // RECEIVE_BUFFER_MAX_LENGTH fails instead of growing the stream.
         _PacketStream = new MemoryStream(_ReceiveBuffer, 0, RECEIVE_BUFFER_MAX_LENGTH);
         _PacketReader = new BinaryReader(_PacketStream);

         _UpdateIntervalTimer.Interval = new TimeSpan(0, 0, 0, 0, DEFAULT_UPDATE_INTERVAL_MSEC);
         // The first tick comes one interval after Start. The IsEnabled setter therefore sends the
         // first probe itself.
         _UpdateIntervalTimer.Tick += new EventHandler(EventHandlerUpdateIntervalTimerElapsed);

         InitializeOldIVuDeviceList();
      }

      /// <summary>
      /// Fills the device-type list that UpdateSensorType checks for unregistered series.
      /// </summary>
      private void InitializeOldIVuDeviceList()
      {
         _oldIVuDeviceList.Add("PTG");
         _oldIVuDeviceList.Add("PRB");
         _oldIVuDeviceList.Add("PTB");
         _oldIVuDeviceList.Add("PRG");
         _oldIVuDeviceList.Add("TC2");
         _oldIVuDeviceList.Add("TG2");
         _oldIVuDeviceList.Add("TB2");
      }

      /// <summary>
      /// Closes each socket that dropped out of _TransmitSockets and logs the local endpoint of
      /// each new one. Nothing else in the class closes transmit sockets.
      /// </summary>
      void TransmitSockets_CollectionChangedBulk(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
         if (e.OldItems != null)
         {
            // OfType skips entries that are not sockets, including nulls, so a failed creation
            // that yielded null causes no Close call.
            foreach (Socket soToClose in e.OldItems.OfType<Socket>())
            {
               Log.DebugFormat("transmitsocket.remove.{0}", soToClose.LocalEndPoint);
               soToClose.Close();
            }
         }
         if (e.NewItems != null)
         {
            foreach (Socket soTmp in e.NewItems.OfType<Socket>())
            {
               Log.DebugFormat("transmitsocket.add.{0}", soTmp.LocalEndPoint);
            }
         }
      }
      #endregion


      #region Models
      public ReadOnlyBulkObservableCollection<SensorDescriptor> DiscoveredSensors
      {
         get
         {
            return _DiscoveredSensors.AsReadOnly();
         }
      }
      #endregion

      //-=-=-

      #region private methods

      #region Socket Management
      /// <summary>
      /// Create and bind a socket to the given IP Address
      /// </summary>
      /// <param name="ipaddr"></param>
      /// <returns></returns>
      Socket CreateTransmitSocket(System.Net.IPAddress ipaddr)
      {
         // Tries each port in the list in order and returns the first socket that binds. It
         // returns null when every port reports 10048, in which case the address has no transmit
         // socket.
         int count = ServicePortAssignments.SensorDiscoverySendPortTryList.Length;

         // iterate all port numbers to find an available one
         for(int index = 0; index < count; ++index)
         {
            IPEndPoint ipep = new IPEndPoint(ipaddr, ServicePortAssignments.SensorDiscoverySendPortTryList[index]);
            Socket soTmp = new Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            // Required before SendTo may target the broadcast address.
            soTmp.EnableBroadcast = true;

            try
            {
               soTmp.Bind(ipep); // bind the socket to the local IP Address (single port) for transmitting broadcast packets
            }
            catch(SocketException ex)
            {
               // Port taken: the next candidate port is tried with a new socket.
               if(ex.ErrorCode == 10048) // "Address already in use" error, try again
               {
                  continue;
               }
               else if(ex.ErrorCode == 10049) // "The requested address is not valid in its context" error, no use trying to re-bind since local interface is not yet operations
               {
                  Log.WarnFormat("Socket Binding Exception: {0}", ex.Message);

                  // find interface with matching local name
                  var failedInterface = _SelectedNetworkInterfaces.FirstOrDefault(ni => ni.IPAddress != null && ni.IPAddress.Text == ipaddr.ToString());
                  if(failedInterface != null)
                  {
                     Task.Delay(500).ContinueWith(t =>
                     {
                        _Error10049List.Add(failedInterface);
                        _OperationalNetworkInterfaces.ReapplyFilter();
                     });

                     Task.Delay(5000).ContinueWith(t =>
                     {
                        _Error10049List.Remove(failedInterface);
                        _OperationalNetworkInterfaces.ReapplyFilter();
                     });
                  }
               }
               else
               {
                  // Any other bind failure propagates to the collection transform that asked for
                  // the socket.
                  throw; // rethrow
               }
            }

            Log.DebugFormat("CreateSocket.{0}", soTmp.LocalEndPoint);
            return soTmp;
         }

         return null;
      }

      #endregion

      #region UDP datagram TX/RX
      /// <summary>
      /// Opens the receive socket and starts the first asynchronous receive. The receive chain then
      /// keeps itself going from OnReceiveDiscoveryData.
      /// </summary>
      void StartReceiving()
      {
         using (new ScopeSentinel(Scope.SensorNeighborhoodService.Start)) // tag-nh
         {
            EndPoint endpointTmp = _BroadcastEndPointSend;

            _ReceiveSocket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
            _ReceiveSocket.EnableBroadcast = true;
            // ReuseAddress lets this socket share the discovery port with other listeners on the
            // same machine.
            _ReceiveSocket.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.ReuseAddress, true);
            _ReceiveSocket.Bind(_BroadcastEndPointReceive); // bind the socket to the local IP Address (single port) for receiving broadcast packets
            // The socket is passed as the async state so the callback can finish the receive on
            // the socket that started it.
            _ReceiveSocket.BeginReceiveFrom(_ReceiveBuffer, 0, RECEIVE_BUFFER_MAX_LENGTH, SocketFlags.None, ref endpointTmp, OnReceiveDiscoveryData, _ReceiveSocket);

            if(_ChannelStatus != null)
            {
               _ChannelStatus.SetConnected();
            }

            Scope.SensorNeighborhoodService.Running.State = true;
         }
      }
      /// <summary>
      /// Closing the socket ends the pending receive, and its callback then returns from the catch
      /// around EndReceiveFrom. Running state is cleared only when a status sink is attached.
      /// </summary>
      void StopReceiving()
      {
         using (new ScopeSentinel(Scope.SensorNeighborhoodService.Stop)) // tag-nh
         {
            if(_ReceiveSocket != null)
            {
               _ReceiveSocket.Close();
               _ReceiveSocket = null;

               if(_ChannelStatus != null)
               {
                  _ChannelStatus.SetDisconnected(ChannelStateType.DISCONNECTED, null);
                  Scope.SensorNeighborhoodService.Running.State = false;
               }
            }
         }
      }
      /// <summary>
      /// Runs on a thread-pool thread for each datagram. Only reply packets are processed, and the
      /// next receive is queued before the callback returns.
      /// </summary>
      void OnReceiveDiscoveryData(IAsyncResult ar)
      {
         using (new ScopeSentinel(Scope.SensorNeighborhoodService.RX_UDP_Packet_Raw)) // tag-nh
         {
            // retrieve the socket from the asynchronous state object
            Socket soCap = ar.AsyncState as Socket;

            // Locals are used because EndReceiveFrom replaces the endpoint with the sender's
            // address. The shared fields stay unchanged.
            EndPoint epCap = _BroadcastEndPointReceive;
            EndPoint epSend = _BroadcastEndPointSend;

            int bytesCaptured = 0;

            // The state is null when the next receive was queued after StopReceiving had already
            // cleared _ReceiveSocket.
            if(soCap == null)
            {
               return;
            }

            try
            {
               // get the data
               bytesCaptured = soCap.EndReceiveFrom(ar, ref epCap);
            }
            catch(Exception ex)
            {
               Log.DebugFormat("Swallowing Exception: {0}", ex.Message);
               // Returning here ends the receive chain, which is the normal way it stops after the
               // socket is closed.
               return;
            }

            if(_ChannelStatus != null)
            {
               _ChannelStatus.SetRXBytesReceived(bytesCaptured, 0);
               _ChannelStatus.SetRXCompleted();
            }

            // Rewinds the reader to the start of the shared buffer. Without this, parsing would
            // resume where the previous packet ended.
            _PacketReader.BaseStream.Position = 0;

            Scope.SensorNeighborhoodService.Packet_Parse.State = true;
            // Parsing gets the captured byte count, so stale bytes from a longer earlier packet
            // beyond that count are not meant to be read.
            DiscoveryPacket packetTmp = DiscoveryPacket.ParseDiscoveryPacket(_PacketReader, bytesCaptured);
            Scope.SensorNeighborhoodService.Packet_Parse.State = false;

            if(packetTmp != null)
            {
               if(packetTmp.PacketType == PacketType.REPLY)
               {
                  using (new ScopeSentinel(Scope.SensorNeighborhoodService.Packet_Reply_Discovery)) // tag-nh
                  {
                     Log.DebugFormat("Process:{0}:{1}", packetTmp.PacketType, packetTmp.PacketUniqueID);
                     ProcessDiscoveryPacket(packetTmp as DiscoveryReplyPacket);
                  }
               }
            }

            // CONTINUE Receiving
            try
            {
               // Queues the next receive. A failure here, for example on a closed socket, ends the
               // receive chain.
               soCap.BeginReceiveFrom(_ReceiveBuffer, 0, RECEIVE_BUFFER_MAX_LENGTH, SocketFlags.None, ref epSend, OnReceiveDiscoveryData, _ReceiveSocket);
            }
            catch(Exception ex)
            {
               Log.DebugFormat("Swallowing Exception: {0}", ex.Message);
               return;
            }
         }
      }

      /// <summary>
      /// Finds a sensor by MAC address and refreshes it, or adds a new descriptor when none
      /// matches. Runs on the receive thread and enumerates _DiscoveredSensors without taking the
      /// lock.
      /// </summary>
      public void ProcessDiscoveryPacket(DiscoveryReplyPacket replyPacket)
      {
         // iterate through each known sensor looking for one with a matching MAC address
         foreach(SensorDescriptor descInfo in _DiscoveredSensors)
         {
            if(descInfo.MACAddress.DoesMatch(replyPacket.MACAddress))
            {
               using (new ScopeSentinel(Scope.SensorNeighborhoodService.Descriptor_Update)) // tag-nh
               {
                  descInfo.UpdateDiscoveryInfo(replyPacket);
                  UpdateSensorType(descInfo, replyPacket);
                  // A sensor counts as reachable when its address and mask share a subnet with any
                  // selected interface, including ones that are down or excluded.
                  descInfo.IsSubnetMatch = this.SelectedNetworkInterfaces.Any(ni => ni.IsSubnetMatch(replyPacket.IPAddress, replyPacket.SubNetMask));
               }

               // A login reply is reported only for a sensor that is already listed. A sensor's
               // first reply just adds its descriptor.
               if (replyPacket.HasResponse())
                  FireEvent_LoginResponseReceived(replyPacket.MACAddress, replyPacket.LoginRequestId, replyPacket.LoginResponse, replyPacket.LoginToken);

               return;
            }
         }

         // if a descriptor was not found matching the given mac address, add the new sensor descriptor to the collection
         using (new ScopeSentinel(Scope.SensorNeighborhoodService.Descriptor_Add)) // tag-nh
         {
            SensorDescriptor newSensorDescriptor = new SensorDescriptor(
               replyPacket.PacketVersion,
               replyPacket.MACAddress,
               replyPacket.IPAddress,
               replyPacket.SubNetMask,
               replyPacket.GatewayAddress,
               replyPacket.Name,
               replyPacket.DeviceType,
               replyPacket.SoftwareVersion,
               replyPacket.BuildNumber,
               replyPacket.ReleaseType,
               replyPacket.ReleaseLabel,
               replyPacket.SeriesID,
               replyPacket.FamilyID,
               replyPacket.SerialNumber,
               "",
               replyPacket.ActiveInspectionSlotNumber,
               replyPacket.ConnectionState,
               replyPacket.TotalRemoteGUIConnections,
               replyPacket.TotalEquipmentConnections,
               replyPacket.EthernetLinkStatus,
               replyPacket.PassCount,
               replyPacket.FailCount,
               replyPacket.MissedTriggerCount,
               replyPacket.MaxNameLength,
               replyPacket.SecurityEnabled,
               replyPacket.LoginResponse,
               replyPacket.LoginToken
            );

            // filter unsupported devices
            UpdateSensorType(newSensorDescriptor, replyPacket);

            // Same lock as the timer snapshot, so the tick never copies the collection while an
            // add is in progress.
            lock (_DiscoveredSensors)
               _DiscoveredSensors.Add(newSensorDescriptor);

            Log.DebugFormat("Add(newSensorDescriptor) new count: {0}", _DiscoveredSensors.Count);
         }
      }

      /// <summary>
      /// Sets the compatibility and family flags from the descriptor's series ID. For example, a
      /// registered series equal to the iVu constant sets IsiVuSensor, and any other registered
      /// series sets IsVESensor. An unregistered series with device type "TC2" is marked
      /// incompatible and its DeviceType becomes "??", but IsiVuSensor is still set.
      /// </summary>
      private void UpdateSensorType(SensorDescriptor newSensorDescriptor, DiscoveryReplyPacket replyPacket)
      {
         string seriesID = newSensorDescriptor.SeriesID;

         if(_bannerSeriesIDList.Contains(seriesID))
         {
            if (seriesID == ProductFamily.BANNER_SENSOR_SERIES_IVU)
               newSensorDescriptor.IsiVuSensor = true;
            else
               newSensorDescriptor.IsVESensor = true;

            newSensorDescriptor.IsIncompatible = false;
         }
         else
         {
            newSensorDescriptor.IsVESensor = false;
            newSensorDescriptor.IsIncompatible = true;

            // The device type is taken from the packet because the descriptor's own value is
            // overwritten on the next line.
            string deviceType = replyPacket.DeviceType;
            newSensorDescriptor.DeviceType = UNIDENTIFIED_MODEL;

            if(!string.IsNullOrEmpty(deviceType) && _oldIVuDeviceList.Contains(deviceType))
            {
               newSensorDescriptor.IsiVuSensor = true;
            }
         }
      }

      /// <summary>
      /// Broadcasts a request to change a sensor's name and network settings. The target is
      /// identified by the MAC field, and a non-zero reqId adds the login request ID and token.
      /// </summary>
      public void ChangeSensorPropertiesViaUDP(SensorDescriptor descriptor, string name, IPv4Address ipaddress, IPv4Address subnet, IPv4Address gateway, uint reqId = 0, uint token = 0)
      {
         if(name == null) { throw new ArgumentNullException("name"); }
         if(ipaddress == null) { throw new ArgumentNullException("ipaddress"); }
         if(subnet == null) { throw new ArgumentNullException("subnet"); }
         if(gateway == null) { throw new ArgumentNullException("gateway"); }

         List<string> fieldsList = new List<string>();

         fieldsList.Add(string.Format("MAC={0}", descriptor.MACAddress.Text));
         fieldsList.Add(string.Format("Name={0}", name));
         // Encoding.ASCII turns characters above 0x7F into '?', so the name is also sent as hex
         // UTF-16 code units. For example, "Ab" becomes "0041" followed by "0062".
         fieldsList.Add(string.Format("NameWide={0}", EncodeToASCII(name)));
         fieldsList.Add(string.Format("IP={0}", ipaddress.Text));
         fieldsList.Add(string.Format("NetMask={0}", subnet.Text));
         fieldsList.Add(string.Format("Gateway={0}", gateway.Text));

         if(reqId != 0)
         {
            fieldsList.Add(string.Format("BLgnReqId={0}", reqId));
            fieldsList.Add(string.Format("BLgnTkn={0}", token));
         }

         // Fields are joined with commas, so the packet text reads MAC=...,Name=...,NameWide=...
         // and so on.
         string fieldsString = string.Join(",", fieldsList);

         byte[] data;
         using (MemoryStream ms = new MemoryStream())
         {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
               // Packet layout: an eight-byte ASCII tag, the four-byte little-endian packet ID,
               // the ASCII field text and a terminating zero byte.
               bw.Write(System.Text.Encoding.ASCII.GetBytes("iVu+SETI"));
               // Writes the current ID and then increments it, whereas SendBroadcastPackets
               // increments first.
               bw.Write(_PacketUniqueID++);
               bw.Write(System.Text.Encoding.ASCII.GetBytes(fieldsString));
               bw.Write((byte)0x00);

               data = ms.ToArray();
               string debugOut = System.Text.Encoding.ASCII.GetString(data);
            }
         }

         // broadcast the packet
         foreach (Socket soTmp in _TransmitSockets)
         {
            try
            {
               soTmp.SendTo(data, data.Length, SocketFlags.None, _BroadcastEndPointSend);
            }
            catch (Exception ex)
            {
               Log.DebugFormat("Swallowing Exception: {0}", ex.Message);
            }
         }

      }

      /// <summary>
      /// Broadcasts a login request for the sensor with the given MAC address. The reply comes back
      /// in a discovery reply and is raised through LoginResponseReceived with functionId as the
      /// request ID.
      /// </summary>
      public void UserLoginViaUDP(SensorDescriptor descriptor, string username, string password, uint functionId)
      {
         if (username == null) { throw new ArgumentNullException("usernameUDP"); }
         // A null password is treated as empty before hashing.
         if (password == null) { password = ""; }

         List<string> fieldsList = new List<string>();

         fieldsList.Add(string.Format("MAC={0}", descriptor.MACAddress.Text));
         fieldsList.Add(string.Format("BLgnUrN={0}", username));

         // Usernames recognised by IsMasterLoging get a different hash. In both cases the hash
         // bytes are converted to text with ASCII before being placed in the field.
         if (UserProfile.IsMasterLoging(username))
            fieldsList.Add(string.Format("BLgnPsd={0}", Encoding.ASCII.GetString(UserProfile.CalculateMasterHash(password))));
         else
            fieldsList.Add(string.Format("BLgnPsd={0}", Encoding.ASCII.GetString(UserProfile.CalculateMd5HashHex(password))));

         fieldsList.Add(string.Format("BLgnReqId={0}", functionId));

         string fieldsString = string.Join(",", fieldsList);

         byte[] data;
         using (MemoryStream ms = new MemoryStream())
         {
            using (BinaryWriter bw = new BinaryWriter(ms))
            {
               // Same layout as the set request, with a different eight-byte tag.
               bw.Write(System.Text.Encoding.ASCII.GetBytes("iVu+LGIN"));
               bw.Write(_PacketUniqueID++);
               bw.Write(System.Text.Encoding.ASCII.GetBytes(fieldsString));
               bw.Write((byte)0x00);

               data = ms.ToArray();
               string debugOut = System.Text.Encoding.ASCII.GetString(data);
            }
         }

         // broadcast the packet
         foreach(Socket soTmp in _TransmitSockets)
         {
            try
            {
               soTmp.SendTo(data, data.Length, SocketFlags.None, _BroadcastEndPointSend);
            }
            catch(Exception ex)
            {
               Log.DebugFormat("Swallowing Exception: {0}", ex.Message);
            }
         }
      }

      /// <summary>
      /// Builds one header-sized discovery probe and sends it from a snapshot of the transmit
      /// sockets. With no sockets it returns before consuming a packet ID.
      /// </summary>
      void SendBroadcastPackets()
      {
         // SendBroadcastPackets:
         byte[] buffer = new byte[DiscoveryPacket.HEADER_LENGTH];
         // BinaryWriter writes each ASCII char as one byte, so the tag takes eight bytes and the
         // ID four more. The whole HEADER_LENGTH buffer is sent regardless.
         BinaryWriter writer = new BinaryWriter(new MemoryStream(buffer, 0, DiscoveryPacket.HEADER_LENGTH));

         if(_TransmitSockets.Count <= 0)
         {
            return;
         }

         // Incremented before writing, so the first probe after construction carries ID 1 if no
         // other packet was sent earlier.
         _PacketUniqueID++;

         writer.Write('i');
         writer.Write('V');
         writer.Write('u');
         writer.Write('+');
         writer.Write('D');
         writer.Write('I');
         writer.Write('S');
         writer.Write('C');
         writer.Write(_PacketUniqueID);

         // broadcast the packet
         foreach (Socket soTmp in _TransmitSockets.ToArray())
         {
            try
            {
               Log.DebugFormat("Broadcast.{0}", soTmp.LocalEndPoint);
               if(_ChannelStatus != null)
               {
                  _ChannelStatus.SetTXStarted(buffer.Length, 0);
               }

               Scope.SensorNeighborhoodService.TX_UDP_Packet_Discovery.State = true; // tag-nh
               int count = soTmp.SendTo(buffer, buffer.Length, SocketFlags.None, _BroadcastEndPointSend);
               Scope.SensorNeighborhoodService.TX_UDP_Packet_Discovery.State = false;

               if(_ChannelStatus != null)
               {
                  _ChannelStatus.SetTXCompleted();
               }
            }
            catch(Exception ex)
            {
               Log.DebugFormat("Swallowing Exception: {0}", ex.Message);
            }
         }
      }

      /// <summary>
      /// Encode each character of the given text as four hexadecimal digits
      /// </summary>
      private string EncodeToASCII(string source)
      {
         // Builds the result by concatenation, four uppercase hex digits per UTF-16 code unit. An
         // empty input returns "".
         string encoded = "";
         foreach (char ch in source)
         {
            encoded += ((ushort)ch).ToString("X4");
         }
         return encoded;
      }


      #endregion

      #endregion


      #region events
      /// <summary>
      /// Runs every DEFAULT_UPDATE_INTERVAL_MSEC on the dispatcher thread. It first lets each
      /// sensor mark itself not found after its timeout, then sends the next probe while enabled.
      /// </summary>
      void EventHandlerUpdateIntervalTimerElapsed(object sender, EventArgs e)
      {
         using (new ScopeSentinel(Scope.Timers.SensorNeighborhoodRefreshTimer)) // tag-nh
         {
            SensorDescriptor[] sensorsSnapshot;
            // Copies the list under the lock so the receive thread can add sensors while the loop
            // runs.
            lock (_DiscoveredSensors)
               sensorsSnapshot = _DiscoveredSensors.ToArray();

            foreach(SensorDescriptor tempDeviceInfo in sensorsSnapshot)
            {
               TimeSpan tsExpiry;
               ConnectionStateType cStateType = tempDeviceInfo.ConnectionState;

               // establish "not found" timeout as a function of connection state
               // timeout for connected-to devices should be longer since broadcast packets are ignored by iris2k
               if(cStateType == ConnectionStateType.CONNECTED_TO_GUI || cStateType == ConnectionStateType.CONNECTED_TO_REMOTE_GUI)
               {
                  // With 500 ms ticks, a connected sensor has about 80 probe intervals to reply
                  // before it counts as not found, compared with about 20 for the other states.
                  tsExpiry = TimeSpan.FromSeconds(40);
               }
               else
               {
                  tsExpiry = TimeSpan.FromSeconds(10);
               }

               tempDeviceInfo.CheckForNotFound(tsExpiry);
            }

            if (IsEnabled == true)
            {
               SendBroadcastPackets();
               // Start on a running DispatcherTimer restarts its interval, so the next tick comes
               // a full interval after this one.
               _UpdateIntervalTimer.Start();
            }
         }
      }
      #endregion


      #region public properties

      /// <summary>
      /// category:state
      /// </summary>
      public bool IsEnabled
      {
         [System.Diagnostics.DebuggerStepThrough]
         get
         {
            return _IsEnabled;
         }
         // Order matters: the field is set before ReapplyFilter so the filter sees the new value,
         // and receiving starts before the first probe so early replies are caught.
         set
         {
            if(_IsEnabled != value)
            {
               _IsEnabled = value;

               _ActiveNetworkInterfaces.ReapplyFilter();

               if(_IsEnabled == true)
               {
                  StartReceiving();
                  SendBroadcastPackets();
                  _UpdateIntervalTimer.Start();
               }
               else
               {
                  // The timer is stopped before the socket closes, so no tick broadcasts against a
                  // service that is shutting down.
                  _UpdateIntervalTimer.Stop();
                  StopReceiving();
               }
            }
         }
      }
      /// <summary>
      /// category:control
      /// </summary>
      public void ForceRefresh()
      {
         SendBroadcastPackets();
      }


      /// <summary>
      /// category:channel
      /// </summary>
      public ChannelStatus ChannelStatus
      {
         // An attached sink is marked connected at once if receiving is already running, because
         // StartReceiving only reports to a sink that was present at that moment.
         set
         {
            _ChannelStatus = value;

            if(_ChannelStatus != null && this.IsEnabled == true)
            {
               _ChannelStatus.SetConnected();
            }
         }
      }
      /// <summary>
      /// Duplicates are accepted. They are harmless because the list is only used for Contains
      /// checks.
      /// </summary>
      public void RegisterSensorSeriesID(string seriesID)
      {
         _bannerSeriesIDList.Add(seriesID);
      }

      /// <summary>
      /// all network interfaces that compose the active network interface list
      /// </summary>
      /// <!--category:channels-->
      public System.Collections.Generic.IEnumerable<NetworkInterface> SelectedNetworkInterfaces
      {
         // Yields the live collection lazily, so callers see the entries present while they
         // enumerate.
         get
         {
            foreach(var ni in _SelectedNetworkInterfaces)
            {
               yield return ni;
            }
         }
         // Applies only the difference. Interfaces in both the old and new sets stay untouched, so
         // their transmit sockets are not recreated.
         set
         {
            var networkInterfacesToRemove = _SelectedNetworkInterfaces.Where(ni => !value.Contains(ni)).ToArray(); // find old existing entries
            var networkInterfacesToAdd = value.Where(ni => !_SelectedNetworkInterfaces.Contains(ni)).ToArray(); // add missing entries

            if(networkInterfacesToRemove.Length > 0)
            {
               _SelectedNetworkInterfaces.RemoveRange(networkInterfacesToRemove);
            }

            if(networkInterfacesToAdd.Length > 0)
            {
               _SelectedNetworkInterfaces.AddRange(networkInterfacesToAdd);
            }
         }
      }
      #endregion


      #region events

      // since this service provides a callback type interface call,  we share an oldskool event for the callback
      public event System.EventHandler LoginResponseReceived;

      /// <summary>
      /// Raised on the receive thread from ProcessDiscoveryPacket, so handlers that touch UI
      /// objects must marshal to their own thread.
      /// </summary>
      void FireEvent_LoginResponseReceived(MACAddress mac, uint requestId, int responseValue, uint tokenValue)
      {
         if (LoginResponseReceived != null)
            LoginResponseReceived(this, new DiscoveryLoginServiceEventArgs(mac, requestId, responseValue, tokenValue));
      }

      /// <summary>
      /// Immutable carrier for one login reply: the sensor's MAC address, the echoed request ID,
      /// the response value and the token.
      /// </summary>
      public class DiscoveryLoginServiceEventArgs : System.EventArgs
      {
         private readonly MACAddress _MACAddress;
         private readonly int _LoginResponse;
         private readonly uint _LoginToken;
         private readonly uint _RequestId;

         public DiscoveryLoginServiceEventArgs(MACAddress MACAddress, uint RequestId, int LoginResp, uint LoginToken)
         {
            _MACAddress = MACAddress;
            _RequestId = RequestId;
            _LoginResponse = LoginResp;
            _LoginToken = LoginToken;
         }

         public MACAddress MacAddress { get { return _MACAddress; } }
         public int LoginResponse { get { return _LoginResponse; } }
         public uint LoginToken { get { return _LoginToken; } }
         public uint RequestId { get { return _RequestId; } }
      }

      #endregion

      #region PropertyChanged

      public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


      #endregion

   }

}

namespace BelveTor.Services
{
   /// <summary>
   /// Event payload that carries a single error description, fixed at construction.
   /// </summary>
   public class ServiceFailureEventArgs : System.EventArgs
   {
      readonly string _ErrorInfo;
      public ServiceFailureEventArgs(string errorInfo)
      {
         _ErrorInfo = errorInfo;
      }
      public string Errorinfo { get { return _ErrorInfo; } }
   }
}
