/*
 * Tests the application service's start-up against a fake maintenance sensor. The fake answers
 * chosen import request types with canned replies and returns null for any other type.
 * StartService runs the whole sequence and reports through either LoginRequired or LoginSuccess.
 * The version check is also run on its own, after StartMaintenance has brought up only the
 * maintenance service. Both tests use the shared ApplicationService.Instance, so each one detaches
 * its handlers and stops what it started in finally.
 */
using System;
using System.Threading;
using BelveTor.Model;
using BelveTor.Model.MemoryCore;
using BelveTor.Networking;
using BelveTor.Services;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another. This matters here because every test
    /// uses the same singleton and the same fake sensor address.
    /// </summary>
    [Collection("ApplicationService")]
    public class ApplicationServiceTests
    {
        // StartService pings, opens the maintenance channel, checks the protocol version the
        // sensor reports and asks whether a login is needed; the answer picks the event.
        [Theory]
        [InlineData(StandardExportHeader.EXPORT_HEADER_USER_LOGIN_REQUIRED, true)]
        [InlineData(StandardExportHeader.EXPORT_HEADER_USER_LOGIN_NOT_REQUIRED, false)]
        public void StartService_ChecksVersion_ThenRaisesLoginRequiredOrLoginSuccess(uint loginReply, bool expectLoginRequired)
        {
            var app = App();
            var descriptor = NewDescriptor();
            var raised = new ManualResetEventSlim();
            bool loginRequired = false;
            EventHandler<BaseSensorDescriptor> onRequired = (s, d) => { loginRequired = true; raised.Set(); };
            EventHandler<BaseSensorDescriptor> onSuccess = (s, d) => raised.Set();
            app.LoginRequired += onRequired;
            app.LoginSuccess += onSuccess;
            // The responder picks a reply by import type: sensor info for the VE series at
            // protocol version 110, and the login reply under test.
            using (new FakeMaintenanceSensor(type =>
                type == StandardImportHeader.IMPORT_HEADER_DOWNLOAD_SENSOR_INFO ? FakeMaintenanceSensor.SensorInfo(ProductFamily.BANNER_SENSOR_SERIES_VE, 110) :
                type == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_REQUIRED ? FakeMaintenanceSensor.Reply((ushort)loginReply, 0) : null))
            {
                try
                {
                    app.StartService(descriptor);
                    // The login events are raised asynchronously, so the test waits up to ten
                    // seconds for either one.
                    Assert.True(raised.Wait(10000));
                    Assert.Equal(expectLoginRequired, loginRequired);
                    // The descriptor is filled in from the sensor info reply, taking version 110
                    // and becoming a VE sensor because of the VE series.
                    Assert.Equal(110, descriptor.SensorFirmwareProtocolVersion);
                    Assert.True(descriptor.IsVESensor);
                }
                finally
                {
                    // Handlers are detached because the singleton outlives the test; if left
                    // attached, they would fire during later tests.
                    app.LoginRequired -= onRequired;
                    app.LoginSuccess -= onSuccess;
                    app.StopService();
                }
            }
        }

        // The version check keeps to each series' inclusive range; any other series has none.
        // A failing check, called without a connection sequence running, returns false.
        [Theory]
        [InlineData("VE Series", 100, true)]
        [InlineData("VE Series", 99, false)]
        [InlineData("Banner VE Series", 127, false)]
        [InlineData("iVu Series", 2, true)]
        [InlineData("iVu Series", 3, false)]
        [InlineData("Other Series", 1, false)]
        public void CheckFirmwareProtocolVersion_AcceptsOnlyTheSeriesRange(string series, int version, bool expected)
        {
            var app = App();
            var descriptor = NewDescriptor();
            using (new FakeMaintenanceSensor(type => type == StandardImportHeader.IMPORT_HEADER_DOWNLOAD_SENSOR_INFO ? FakeMaintenanceSensor.SensorInfo(series, version) : null))
            {
                try
                {
                    // Only the maintenance service is started, which gives the check a connection
                    // without running the full connection sequence.
                    StartMaintenance(app, descriptor);
                    int reported;
                    // The reported version comes back through the out parameter even when the
                    // check fails, as the 99 and 3 cases show.
                    Assert.Equal(expected, app.CheckFirmwareProtocolVersion(descriptor, out reported));
                    Assert.Equal(version, reported);
                    // SeriesID is taken from the reply whatever the outcome of the check.
                    Assert.Equal(series, descriptor.SeriesID);
                }
                finally
                {
                    // Only the maintenance service was started, so only it is stopped here.
                    app.StopMaintenanceService();
                }
            }
        }

        /// <summary>
        /// The application with both discovery services switched off as soon as it exists, so
        /// no discovery packet leaves this machine whatever dispatcher later runs on this thread.
        /// </summary>
        internal static ApplicationService App()
        {
            var app = ApplicationService.Instance;
            app.NetworkNeighborhoodDiscoveryService.IsEnabled = false;
            app.SensorNeighborhoodDiscoveryService.IsEnabled = false;
            return app;
        }

        internal static SensorDescriptor NewDescriptor()
        {
            // The descriptor points at the fake sensor's address, which is where the services
            // connect.
            var descriptor = new SensorDescriptor();
            descriptor.IPAddress = IPv4Address.Parse(FakeMaintenanceSensor.Address);
            return descriptor;
        }

        internal static void StartMaintenance(ApplicationService app, BaseSensorDescriptor descriptor)
        {
            // StartService may return before the service is running, so its state is polled every
            // 10 ms for up to ten seconds.
            app.MaintenanceService.StartService(descriptor);
            var deadline = DateTime.Now.AddSeconds(10);
            while (app.MaintenanceService.ServiceState != ServiceStateType.SERVICE_RUNNING && DateTime.Now < deadline)
                Thread.Sleep(10);
            // The final assert turns a timeout into a failure that shows the state the service
            // reached.
            Assert.Equal(ServiceStateType.SERVICE_RUNNING, app.MaintenanceService.ServiceState);
        }
    }
}
