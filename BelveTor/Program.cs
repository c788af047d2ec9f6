using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Services;

namespace BelveTor
{
    /// <summary>
    /// The start of the program, standing where its UI would: the main thread runs the dispatcher
    /// the services' timers tick on, and each typed command is invoked there as one call of the
    /// real service, with the events that come back printed.
    /// </summary>
    public static partial class Program
    {
        private static readonly string HELP =
            "commands: discover | connect ADDRESS | login USER PASSWORD | session | disconnect | read PATH | write PATH VALUE" + MAINTENANCE_HELP + SESSION_HELP + " | quit";

        private static ApplicationService _Application;
        private static SensorDescriptor _Descriptor;

        public static int Main(string[] args)
        {
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            // The first touch creates the services and starts discovery on this thread.
            _Application = ApplicationService.Instance;
            Hook(_Application);
            // The scope server's diagnostic channels (127.0.0.1:38529..38532).
            BelveTor.Model.ScopeServer.ScopeServer.StartServer();

            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    InvokeAndWait(dispatcher, () => Run(line));
                }
                InvokeAndWait(dispatcher, () => _Application.StopService());
                // Ends here rather than by shutting the dispatcher down: Mono's DispatcherTimer
                // still ticks into a dispatcher that has shut down, and that throws.
                Environment.Exit(0);
            });
            reader.IsBackground = true;
            reader.Start();

            Console.WriteLine(HELP);
            Dispatcher.Run();
            return 0;
        }

        /// <summary>
        /// Runs the action on the dispatcher's thread and waits for it to end (Mono's
        /// Dispatcher.Invoke from another thread does not return, so BeginInvoke and a wait).
        /// </summary>
        private static void InvokeAndWait(Dispatcher dispatcher, Action action)
        {
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        action();
                    }
                    finally
                    {
                        done.Set();
                    }
                }));
                // Mono's dispatcher can lose the mark of a queued call when a timer's call is
                // queued at the same moment; one more call at the same priority marks it again.
                while (!done.WaitOne(1000))
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => { }));
            }
        }

        private static void Hook(ApplicationService application)
        {
            HookMaintenance(application);
            HookSession(application);
            application.PropertyChanged += (s, e) => PrintStatus(e, "status", application.ServiceStatusInfo);
            application.ServiceFailure += (s, e) => Console.WriteLine("failure: " + e.Errorinfo);
            application.LoginRequired += (s, d) => Console.WriteLine("login required by {0} (login USER PASSWORD)", d.IPAddress);
            application.LoginSuccess += (s, d) => Console.WriteLine("connected to {0}, no login needed (session)", d.IPAddress);
            application.ConnectionSuccess += (s, d) => Console.WriteLine("session starting with {0}", d.IPAddress);
            application.MaintenanceService.ServiceEvent += (s, e) => Console.WriteLine("maintenance channel: " + e.State);

            VESessionService session = application.VESensorSessionService;
            session.ServiceStateUpdated += (s, e) =>
            {
                Console.WriteLine("session: " + e.ServiceState);
                if (e.ServiceState == ServiceStateType.SERVICE_ABORTED)
                    PrintLastRuntimeError();
            };
            session.ServiceFailure += (s, e) => Console.WriteLine("session failure: " + e.Errorinfo);
            session.PropertyChanged += (s, e) =>
            {
                PrintStatus(e, "session status", session.ServiceStatusInfo);
                if (e.PropertyName == "Sensor")
                {
                    Sensor sensor = session.Sensor;
                    Console.WriteLine(sensor == null ? "sensor released" : "sensor built: " + sensor.DataValueSet.ValueSet.Items.Count() + " values");
                }
            };
        }

        /// <summary>
        /// What an aborted session leaves for the error display: the last runtime error, with the
        /// method an exception came from.
        /// </summary>
        private static void PrintLastRuntimeError()
        {
            RuntimeError error = RuntimeError.RecordedErrors.LastOrDefault();
            if (error == null)
                return;
            var where = error.ErrorException != null ? error.ErrorException.TargetSite : null;
            Console.WriteLine("runtime error: {0} at {1}: {2}{3}", error.CompactDescription, error.ErrorLocation, error.ErrorDetails,
                              where != null ? " (in " + where.DeclaringType.Name + "." + where.Name + ")" : "");
        }

        private static void PrintStatus(PropertyChangedEventArgs e, string label, string text)
        {
            if (e.PropertyName == "ServiceStatusInfo" && !string.IsNullOrEmpty(text))
                Console.WriteLine(label + ": " + text);
        }

        /// <summary>
        /// Runs one command line; a mistake prints an error and the program goes on.
        /// </summary>
        public static void Run(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;

            try
            {
                switch (words[0])
                {
                    case "discover" when words.Length == 1:
                        Discover();
                        return;
                    case "connect" when words.Length == 2:
                        Connect(words[1]);
                        return;
                    case "login" when words.Length == 2 || words.Length == 3:
                        Login(words[1], words.Length == 3 ? words[2] : "");
                        return;
                    case "session" when words.Length == 1:
                        _Application.StartSessionService();
                        return;
                    case "disconnect" when words.Length == 1:
                        ApplicationService.Instance.StopService();
                        return;
                    case "read" when words.Length == 2:
                        Read(words[1]);
                        return;
                    case "write" when words.Length >= 3:
                        Write(words[1], string.Join(" ", words.Skip(2)));
                        return;
                }
                if (RunMaintenance(words))
                    return;
                if (RunSession(words))
                    return;
                Console.WriteLine("error: unknown command '{0}'. {1}", line.Trim(), HELP);
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.Message);
            }
        }

        private static void Discover()
        {
            SensorDescriptor[] sensors = _Application.SensorNeighborhoodDiscoveryService.DiscoveredSensors.ToArray();
            Console.WriteLine("{0} sensor(s) found", sensors.Length);
            foreach (SensorDescriptor sensor in sensors)
            {
                Console.WriteLine("  {0}  {1}  {2}  {3}  {4}  {5}", sensor.IPAddress, sensor.Name, sensor.MACAddress, sensor.SeriesID, sensor.DeviceType, sensor.ConnectionState);
            }
        }

        /// <summary>
        /// Connects to the discovered sensor at that address, or to a new descriptor for it.
        /// </summary>
        private static void Connect(string address)
        {
            IPv4Address ipAddress = IPv4Address.Parse(address);
            _Descriptor = _Application.SensorNeighborhoodDiscoveryService.DiscoveredSensors.FirstOrDefault(d => d.IPAddress.Text == ipAddress.Text)
                          ?? new SensorDescriptor { IPAddress = ipAddress };
            _Application.StartService(_Descriptor);
        }

        private static void Login(string user, string password)
        {
            uint token;
            uint response = _Application.AttemptLogin(user, password, StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT, out token);
            string name = Enum.IsDefined(typeof(UserLoginResponseCode), response)
                ? ((UserLoginResponseCode)response).ToString()
                : ((MaintenanceService.LoginUserResponse)response).ToString();
            Console.WriteLine("login answer: {0} ({1}), token {2}, login name '{3}'", name, response, token, _Descriptor != null ? _Descriptor.LoginName : "");
        }

        private static DataValue FindValue(string path)
        {
            SessionService session = _Application.SensorSessionService;
            Sensor sensor = session != null ? session.Sensor : null;
            if (sensor == null)
                throw new InvalidOperationException("no session sensor (connect, then session)");
            DataValue value = sensor.GetDataValue(path);
            if (value == null)
                throw new ArgumentException("unknown path " + path);
            return value;
        }

        private static void Read(string path)
        {
            DataValue value = FindValue(path);
            PrintWhenCompleted(value);
            value.PullValueFromServer();
        }

        /// <summary>
        /// Sets the value's pending value from the text (values whose pending value is a number,
        /// a flag or a string) and writes it to the sensor.
        /// </summary>
        private static void Write(string path, string text)
        {
            DataValue value = FindValue(path);
            var pending = value.GetType().GetProperty("PendingValue");
            if (pending == null || !(pending.PropertyType.IsPrimitive || pending.PropertyType == typeof(string)))
                throw new ArgumentException(path + " is not written from text");
            pending.SetValue(value, Convert.ChangeType(text, pending.PropertyType, CultureInfo.InvariantCulture));
            PrintWhenCompleted(value);
            value.PushValueToServer();
        }

        private static void PrintWhenCompleted(DataValue value)
        {
            EventHandler<ClientRequestCompletedEventArgs> completed = null;
            completed = (s, e) =>
            {
                value.ClientRequestCompleted -= completed;
                Console.WriteLine("{0} = {1} ({2})", value.TextID, value, e.DataValueState);
            };
            value.ClientRequestCompleted += completed;
        }
    }
}
