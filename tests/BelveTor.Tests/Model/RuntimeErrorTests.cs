/*
 * Checks the runtime error records. Latch stores an error with its recommended actions but raises
 * no Created event. Register raises Created with the first recorded error as sender. File
 * exceptions map to error codes, and the comms log announces each entry it adds. The error list
 * and events are static, so each test clears the list and unsubscribes in finally blocks so that
 * no test sees another's entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BelveTor.Model;
using BelveTor.Model.ErrorHandling;
using Xunit;

namespace BelveTor.Tests
{
    public class RuntimeErrorTests
    {
        [Fact]
        public void Latch_RecordsErrorWithRecommendedActionsAndRegisterReportsTheFirst()
        {
            object reported = null;
            // The handler keeps the sender, which is the error the event reports.
            EventHandler handler = (sender, e) => reported = sender;
            // The recorded list is process-wide, so it is cleared first for Single below to see
            // only this test's entry.
            RuntimeError.ClearAllEntries();
            RuntimeError.Created += handler;
            try
            {
                RuntimeError.Latch(ErrorLocationType.SENSOR_PINGER, ErrorCodeType.E_SENSOR_PING_FAILED, "no reply");

                // Latch records the error but does not raise Created.
                Assert.Null(reported);
                RuntimeError error = Assert.Single(RuntimeError.RecordedErrors);
                // The compact description is the code's name followed by its number in
                // parentheses.
                Assert.Equal("E_SENSOR_PING_FAILED (10005)", error.CompactDescription);
                Assert.Equal(new List<RecommendedActionType>
                {
                    RecommendedActionType.SENSOR_VERIFY_ENERGIZED,
                    RecommendedActionType.SENSOR_VERIFY_CABLES_CONNECTED,
                    RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_ENERGIZED,
                    RecommendedActionType.NETWORK_EQUIPMENT_VERIFY_CABLES_CONNECTED,
                    RecommendedActionType.NETWORK_ADAPTER_VERIFY_PROPERLY_CONFIGURED,
                    RecommendedActionType.ETHERNET_VERIFY_SENSOR_IP_ADDRESS_VALID,
                    RecommendedActionType.ETHERNET_VERIFY_SENSOR_SUBNET_VALID,
                }, error.RecommendedActions);

                RuntimeError.Register(ErrorLocationType.FILE_IO, ErrorCodeType.E_SYSTEM_IO_EXCEPTION, "later");
                // Register raises Created with the first recorded error, the latched one, as
                // sender rather than the error it just added.
                Assert.Same(error, reported);
                Assert.Equal(2, RuntimeError.RecordedErrors.Count);
            }
            finally
            {
                RuntimeError.Created -= handler;
                RuntimeError.ClearAllEntries();
            }
        }

        [Fact]
        public void RecommendedActions_UnlistedCodeAsksForSupport()
        {
            // A code with no listed actions falls back to calling customer support, while the
            // firmware-update boot failure asks only for a sensor reboot.
            Assert.Equal(RecommendedActionType.SUPPORT_CALL_CUSTOMER_SUPPORT, Assert.Single(RecommendedActions.Determine(ErrorCodeType.E_NONE)));
            Assert.Equal(RecommendedActionType.SENSOR_REBOOT, Assert.Single(RecommendedActions.Determine(ErrorCodeType.PAYLOAD_TYPE_FW_UPDATE_FAIL_BOOT_UPDATING)));
        }

        /// <summary>
        /// IO and access errors both map to the IO code, and invalid-data and argument errors map
        /// to the invalid-format code. Any other exception is not handled: the call returns false
        /// and nothing is recorded.
        /// </summary>
        public static TheoryData<Exception, ErrorCodeType?> FileErrors = new TheoryData<Exception, ErrorCodeType?>
        {
            { new IOException("disk"), ErrorCodeType.E_SYSTEM_IO_EXCEPTION },
            { new UnauthorizedAccessException("denied"), ErrorCodeType.E_SYSTEM_IO_EXCEPTION },
            { new InvalidDataException("bad"), ErrorCodeType.E_INVALID_FILE_FORMAT },
            { new ArgumentException("bad"), ErrorCodeType.E_INVALID_FILE_FORMAT },
            { new InvalidOperationException("other"), null },
        };

        [Theory]
        [MemberData(nameof(FileErrors))]
        public void HandleFileIOException_RegistersKnownFileErrors(Exception exception, ErrorCodeType? expected)
        {
            RuntimeError.ClearAllEntries();
            try
            {
                // The return value is true exactly when an error was registered.
                Assert.Equal(expected != null, RuntimeError.HandleFileIOException(exception));
                if (expected != null)
                    Assert.Equal(expected.Value, Assert.Single(RuntimeError.RecordedErrors).ErrorCode);
                else
                    Assert.Empty(RuntimeError.RecordedErrors);
            }
            finally
            {
                RuntimeError.ClearAllEntries();
            }
        }

        [Fact]
        public void CommsLog_AnnouncesEachEntry()
        {
            RuntimeLog.LogEntry announced = null;
            EventHandler<RuntimeLog.EventArgs> handler = (sender, e) => announced = e.LogEntry;
            RuntimeLog.CommsLog.EntryCreated += handler;
            try
            {
                RuntimeLog.LogEntry entry = RuntimeLog.CommsLog.AddEntry("TX ==> ping");
                // The entry must already have been announced by the time AddEntry returns, and the
                // event carries the same instance it returned.
                Assert.Same(entry, announced);
                Assert.Equal("TX ==> ping", announced.Info);
            }
            finally
            {
                // CommsLog is static, so the handler is removed even when an assert fails.
                RuntimeLog.CommsLog.EntryCreated -= handler;
            }
        }
    }
}
