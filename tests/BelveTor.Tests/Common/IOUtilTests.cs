/*
 * Tests IOUtil.WaitForFile, which keeps trying to open a file until it succeeds or a maximum wait
 * passes. One test holds a temp file exclusively and releases it after 300 ms. The other asks for
 * a file that does not exist and expects FileNotFoundException only after the 300 ms limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using BelveTor.Common;
using Xunit;

namespace BelveTor.Tests
{
    public class IOUtilTests
    {
        [Fact]
        public void WaitForFileOpensTheFileOnceItIsReleased()
        {
            var file = new FileInfo(Path.GetTempFileName());
            try
            {
                var holder = new FileStream(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                // The exclusive handle is disposed on a thread-pool thread after 300 ms, while
                // WaitForFile is still retrying.
                var release = Task.Delay(300).ContinueWith(t => holder.Dispose());

                using (var stream = IOUtil.WaitForFile(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None, TimeSpan.FromSeconds(10)))
                {
                    // A completed release proves the call did not return while the file was still
                    // held.
                    Assert.True(release.IsCompleted);
                    Assert.True(stream.CanWrite);
                }
            }
            finally
            {
                file.Delete();
            }
        }

        [Fact]
        public void WaitForFileRetriesAMissingFileUntilMaxWaitAndThenThrows()
        {
            // A fresh GUID name makes sure the file does not exist.
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".missing"));
            var watch = Stopwatch.StartNew();

            Assert.Throws<FileNotFoundException>(() =>
                IOUtil.WaitForFile(file, FileMode.Open, FileAccess.Read, FileShare.Read, TimeSpan.FromMilliseconds(300)));

            Assert.True(watch.ElapsedMilliseconds >= 300);
        }
    }
}
