/*
 * Each test case runs a FakeMaintenanceSensor that answers only one import header type with a
 * header-only reply. The case starts the application's maintenance service against that sensor
 * through the ApplicationServiceTests helpers, makes one login or login-required query, and checks
 * the result. The maintenance service is stopped in finally, inside the using block, so it stops
 * before the fake sensor's listener is disposed.
 */
using BelveTor.Model.MemoryCore;
using BelveTor.Services;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, so these tests never drive the
    /// shared application service at the same time as the other classes in "ApplicationService".
    /// </summary>
    [Collection("ApplicationService")]
    public class MaintenanceReplyTests
    {
        // Login over the maintenance channel: the sensor's reply type is the answer, a granted
        // login hands back the token from the reply's instance field and keeps the user name.
        [Theory]
        [InlineData(StandardExportHeader.EXPORT_HEADER_USER_LOGIN_SUCCESS, 42u, (uint)UserLoginResponseCode.USER_PROFILE_LOGIN_SUCCESSFULLY, 42u, "admin")]
        [InlineData(StandardExportHeader.EXPORT_HEADER_USER_LOGIN_FAILED_INCORRECT_PASSWORD, 0u, (uint)UserLoginResponseCode.USER_PROFILE_SAVE_FAILED, 0u, "")]
        [InlineData(StandardExportHeader.EXPORT_HEADER_USER_LOGIN_CANCELED, 0u, (uint)MaintenanceService.LoginUserResponse.LOGIN_ERROR_INVALID_DEVICE_RESPONSE, 0u, "")]
        public void Login_ReturnsTheSensorsAnswer(uint replyType, uint replyInstance, uint expected, uint expectedToken, string expectedLoginName)
        {
            var app = ApplicationServiceTests.App();
            var descriptor = ApplicationServiceTests.NewDescriptor();
            // Any other request type gets a null answer, so only the login request receives a
            // reply.
            using (new FakeMaintenanceSensor(type => type == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT ? FakeMaintenanceSensor.Reply((ushort)replyType, replyInstance) : null))
            {
                try
                {
                    ApplicationServiceTests.StartMaintenance(app, descriptor);
                    uint token;
                    // For example, a LOGIN_SUCCESS reply with instance 42 yields
                    // USER_PROFILE_LOGIN_SUCCESSFULLY, token 42 and LoginName "admin". An
                    // incorrect-password reply yields USER_PROFILE_SAVE_FAILED and a canceled
                    // reply yields LOGIN_ERROR_INVALID_DEVICE_RESPONSE; in both failing cases the
                    // token is 0 and LoginName is expected to be empty.
                    uint answer = app.LoginService.UserLoginByStandardImporHeaderID("admin", "secret", descriptor, StandardImportHeader.IMPORT_HEADER_USER_LOGIN_TO_CONNECT, out token);
                    Assert.Equal(expected, answer);
                    Assert.Equal(expectedToken, token);
                    Assert.Equal(expectedLoginName, descriptor.LoginName);
                }
                finally
                {
                    app.StopMaintenanceService();
                }
            }
        }

        [Theory]
        [InlineData(StandardExportHeader.EXPORT_HEADER_USER_LOGIN_REQUIRED, true)]
        [InlineData(StandardExportHeader.EXPORT_HEADER_USER_LOGIN_NOT_REQUIRED, false)]
        public void IsLoginRequired_FollowsTheReplyType(uint replyType, bool expected)
        {
            var app = ApplicationServiceTests.App();
            var descriptor = ApplicationServiceTests.NewDescriptor();
            // The reply's instance field is 0 here, since only the reply type decides the result.
            using (new FakeMaintenanceSensor(type => type == StandardImportHeader.IMPORT_HEADER_USER_LOGIN_REQUIRED ? FakeMaintenanceSensor.Reply((ushort)replyType, 0) : null))
            {
                try
                {
                    ApplicationServiceTests.StartMaintenance(app, descriptor);
                    Assert.Equal(expected, app.IsLoginRequired(descriptor, 110));
                }
                finally
                {
                    app.StopMaintenanceService();
                }
            }
        }
    }
}
