using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BelveTor.Common.Collections;
using BelveTor.Model;
using Xunit;

namespace BelveTor.Tests
{
    /// <summary>
    /// A change to the favourites is written to the file after the debounce delay; Dispose
    /// writes a change that is still waiting at once.
    /// </summary>
    public class FavoritesAutoSaveTests
    {
        private static bool WaitForFileText(string file, string text, TimeSpan timeout)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < timeout)
            {
                try
                {
                    if (File.Exists(file) && File.ReadAllText(file).Contains(text))
                        return true;
                }
                catch (IOException)
                {
                    // the file is being written
                }
                Thread.Sleep(20);
            }
            return false;
        }

        [Fact]
        public void ChangeIsWrittenAfterTheDelayAndDisposeFlushes()
        {
            string file = Path.Combine(Path.GetTempPath(), "favorites-" + Guid.NewGuid().ToString("N") + ".xml");
            var favorites = new BulkObservableCollection<SensorFavoriteGroup>();
            var group = new SensorFavoriteGroup("Line 1");
            favorites.Add(group);
            try
            {
                using (var autoSave = new FavoritesAutoSave(favorites, file))
                {
                    // Hooking the existing groups counts as a change.
                    Assert.True(WaitForFileText(file, "Line 1", TimeSpan.FromSeconds(5)));

                    group.Name = "Line 2";
                    Assert.True(WaitForFileText(file, "Line 2", TimeSpan.FromSeconds(5)));

                    favorites.Add(new SensorFavoriteGroup("Line 3"));
                    group.Name = "Line 4";
                }
                // Dispose wrote the last snapshot without waiting for the delay.
                string text = File.ReadAllText(file);
                Assert.Contains("Line 3", text);
                Assert.Contains("Line 4", text);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
