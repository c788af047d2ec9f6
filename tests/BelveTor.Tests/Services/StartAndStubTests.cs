using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Model.Values;
using BelveTor.Networking;
using BelveTor.Services;
using BelveTor.Stubs;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// The stand-in sensor on 127.0.0.2 and one thread running a dispatcher for the whole test
    /// run, as the start program's main thread: the application's calls are made on it. The
    /// discovery settings come from App.config.
    /// </summary>
    public sealed class StandInFixture : IDisposable
    {
        private static readonly Lazy<Dispatcher> SharedDispatcher = new Lazy<Dispatcher>(StartDispatcher);

        public readonly SensorStub Sensor;
        public readonly ApplicationService App;

        public StandInFixture()
        {
            string folder = Path.GetDirectoryName(new Uri(typeof(StandInFixture).Assembly.CodeBase).LocalPath);
            Sensor = new SensorStub(SensorStub.DEFAULT_ADDRESS, Path.Combine(folder, "Data", "stub-dictionary.xml"));
            Sensor.Start();

            // Discovery starts switched off: Discovery_FindsTheStandIn switches it on; App.config points it at the
            // stand-in.
            App = Call(() => ApplicationServiceTests.App());
        }

        private static Dispatcher StartDispatcher()
        {
            Dispatcher dispatcher = null;
            using (var running = new ManualResetEvent(false))
            {
                new Thread(() =>
                {
                    dispatcher = Dispatcher.CurrentDispatcher;
                    dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => running.Set()));
                    Dispatcher.Run();
                }) { IsBackground = true }.Start();
                running.WaitOne();
            }
            return dispatcher;
        }

        /// <summary>Runs the call on the dispatcher's thread and returns its result.</summary>
        public static T Call<T>(Func<T> call)
        {
            T result = default(T);
            Exception error = null;
            using (var done = new ManualResetEvent(false))
            {
                SharedDispatcher.Value.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try { result = call(); }
                    catch (Exception ex) { error = ex; }
                    finally { done.Set(); }
                }));
                // Mono's dispatcher can lose the mark of a queued call when a timer's call is
                // queued at the same moment; one more call at the same priority marks it again.
                while (!done.WaitOne(1000))
                    SharedDispatcher.Value.BeginInvoke(DispatcherPriority.Normal, new Action(() => { }));
            }
            if (error != null)
                throw error;
            return result;
        }

        public static void Call(Action call)
        {
            Call(() => { call(); return 0; });
        }

        /// <summary>
        /// Starts the connect sequence afresh against the stand-in ("disconnect", then as
        /// "connect 127.0.0.2") and waits for its login question; returns the descriptor used.
        /// </summary>
        public SensorDescriptor Connect()
        {
            var app = App;
            var descriptor = new SensorDescriptor { IPAddress = IPv4Address.Parse(SensorStub.DEFAULT_ADDRESS) };
            var required = new ManualResetEventSlim();
            EventHandler<BaseSensorDescriptor> onRequired = (s, d) => required.Set();
            app.LoginRequired += onRequired;
            try
            {
                Call(() =>
                {
                    BelveTor.Program.Run("disconnect");
                    app.StartService(descriptor);
                });
                Assert.True(required.Wait(20000));
            }
            finally
            {
                app.LoginRequired -= onRequired;
            }
            return descriptor;
        }

        public void Dispose()
        {
            Call(() => App.StopService());
            Sensor.Dispose();
        }
    }

    [Collection("ApplicationService")]
    public class StartAndStubTests
    {
        private readonly StandInFixture _Fixture;

        public StartAndStubTests(StandInFixture fixture)
        {
            _Fixture = fixture;
        }

        // Discovery, sending only to the stand-in's address, lists it from its reply.
        [Fact]
        public void Discovery_FindsTheStandIn()
        {
            var app = _Fixture.App;
            try
            {
                // Enabled on the dispatcher's thread, whose dispatcher then runs their timers.
                StandInFixture.Call(() =>
                {
                    app.NetworkNeighborhoodDiscoveryService.IsEnabled = true;
                    app.SensorNeighborhoodDiscoveryService.IsEnabled = true;
                });
                SensorDescriptor found = null;
                for (int i = 0; i < 50 && found == null; i++)
                {
                    Thread.Sleep(200);
                    found = StandInFixture.Call(() =>
                    {
                        app.SensorNeighborhoodDiscoveryService.ForceRefresh();
                        return app.SensorNeighborhoodDiscoveryService.DiscoveredSensors.FirstOrDefault(d => d.IPAddress.Text == SensorStub.DEFAULT_ADDRESS);
                    });
                }

                Assert.NotNull(found);
                Assert.Equal(_Fixture.Sensor.Name, found.Name);
                Assert.Equal(_Fixture.Sensor.MACAddress, found.MACAddress.Text);
                Assert.Equal(ProductFamily.BANNER_SENSOR_SERIES_VE, found.SeriesID);
                Assert.True(found.IsVESensor);
            }
            finally
            {
                StandInFixture.Call(() =>
                {
                    app.NetworkNeighborhoodDiscoveryService.IsEnabled = false;
                    app.SensorNeighborhoodDiscoveryService.IsEnabled = false;
                });
            }
        }

        // Connect runs ping, maintenance channel, version check and login query against the
        // stand-in; its user table refuses a wrong password and grants the right one.
        [Fact]
        public void Connect_ReachesLogin_WrongPasswordRefused()
        {
            var app = _Fixture.App;
            var descriptor = _Fixture.Connect();

            uint token;
            uint wrong = StandInFixture.Call(() => app.AttemptLogin("admin", "wrong", StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT, out token));
            Assert.Equal((uint)UserLoginResponseCode.USER_PROFILE_SAVE_FAILED, wrong);
            Assert.Equal("", descriptor.LoginName);

            uint right = StandInFixture.Call(() => app.AttemptLogin("admin", "admin", StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT, out token));
            Assert.Equal((uint)UserLoginResponseCode.USER_PROFILE_LOGIN_SUCCESSFULLY, right);
            Assert.Equal("admin", descriptor.LoginName);
            Assert.Equal(115, descriptor.SensorFirmwareProtocolVersion);
        }

        // The VE session reads release type, protocol version and field of view over the
        // command channel, downloads the stand-in's dictionary, parses it and builds the Sensor
        // from it, binds its well-known values (each of the type it casts to) and pulls them:
        // the first pull reaches the stand-in. (That read completes through WPF's Application,
        // which Mono lacks, and the session aborts there.)
        [Fact]
        public void Session_DownloadsAndParsesTheStandInsDictionary()
        {
            var app = _Fixture.App;
            var session = app.VESensorSessionService;
            _Fixture.Connect();

            Sensor sensor = null;
            var built = new ManualResetEventSlim();
            PropertyChangedEventHandler onChanged = (s, e) =>
            {
                if (e.PropertyName == "Sensor" && session.Sensor != null && sensor == null)
                {
                    sensor = session.Sensor;
                    built.Set();
                }
            };
            session.PropertyChanged += onChanged;
            try
            {
                StandInFixture.Call(() => app.StartSessionService());
                Assert.True(built.Wait(20000));
            }
            finally
            {
                session.PropertyChanged -= onChanged;
            }

            lock (_Fixture.Sensor.CommandLog)
                Assert.Contains("read " + StubCommandPort.OBJECT_MODEL_ID, _Fixture.Sensor.CommandLog);
            Assert.IsType<EnumerationValue>(sensor.GetDataValue("Sensor.Components.Imager.Trigger"));
            Assert.IsType<CommandValue>(sensor.GetDataValue("Sensor.System.ProductChange.RemoveInspection"));
            Assert.IsType<FloatValue>(sensor.GetDataValue(22));
            Assert.Equal(752, sensor.FOVMaximumWidth);

            // Let the session settle before the next test restarts the connection.
            for (int i = 0; i < 100 && session.ServiceState == ServiceStateType.SERVICE_STARTING; i++)
                Thread.Sleep(50);
            lock (_Fixture.Sensor.CommandLog)
                Assert.Contains(_Fixture.Sensor.CommandLog, r => r.Trim() == "read Sensor.Inspection.Inputs.Name");
        }
    }
}
