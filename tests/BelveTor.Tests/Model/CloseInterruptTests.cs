using BelveTor.Languages;
using BelveTor.Model.CloseInterrupt;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// While a preventer is registered, a close request is held by the warnings it adds; once it
    /// is disposed the request goes through.
    /// </summary>
    [Collection("CloseInterrupt")]
    public class CloseInterruptTests
    {
        [Fact]
        public void PreventerWarningsHoldTheCloseUntilDisposed()
        {
            CloseInterruptManager manager = CloseInterruptManager.ConnectionInstance;
            var warning = new CloseWarning(TextKey.DATAEXPORT_MAP_CONFIGURATION_CHANGED, false);

            using (new ClosePreventer((s, e) => e.Warnings.Add(warning)))
            {
                CloseWarning queried = Assert.Single(manager.QueryWarnings());
                Assert.Same(warning, queried);
                Assert.False(queried.AllowContinue);
                // The application instance is a separate manager and knows nothing of it.
                Assert.Empty(CloseInterruptManager.ApplicationInstance.QueryWarnings());
            }

            Assert.Empty(manager.QueryWarnings());
        }
    }
}
