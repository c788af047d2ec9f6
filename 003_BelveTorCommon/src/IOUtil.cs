/*
 * Opens a FileStream and retries on IOException until a deadline passes, for a file that may be
 * held briefly elsewhere. Each call gets a sequence number so its log lines can be matched. After
 * the deadline, the last IOException is rethrown to the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace BelveTor.Common
{
    public static class IOUtil
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private static long WaitForFile_CallID = 0;
        
        [DebuggerHidden]
        public static FileStream WaitForFile(FileInfo file, FileMode mode, FileAccess access, FileShare share, TimeSpan? maxWait = null, TimeSpan? interval = null)
        {
            if (maxWait == null)
                maxWait = TimeSpan.FromSeconds(1);

            if (interval == null)
                interval = TimeSpan.FromMilliseconds(Math.Min(1000, (maxWait.Value.TotalMilliseconds) / 10));

            var end = DateTime.Now + maxWait.Value;
            // Interlocked keeps call IDs distinct when several threads call at once.
            var myCallID = Interlocked.Increment(ref WaitForFile_CallID);
            
            Log.DebugFormat("WaitForFile.{0}.Start.{1}.{2}:{3}", myCallID, access, share, file.Name);

            while(true)
            {
                try
                {
                    var retVal = new FileStream(file.FullName, mode, access, share);
                    Log.DebugFormat("WaitForFile.{0}.Complete", myCallID);
                    return retVal;
                }
                catch(IOException)
                {
                    // The deadline is checked only after a failed attempt, so at least one open is
                    // tried even with a zero maxWait.
                    if (DateTime.Now > end)
                    {
                        Log.WarnFormat("WaitForFile.{0}.FinalFail", myCallID);
                        throw;
                    }

                    Log.InfoFormat("WaitForFile.{0}.TryAgain", myCallID);
                    Thread.Sleep(interval.Value);
                }
            }
        }
    }
}
