using System;
using System.Threading;

namespace BelveTor.Common.Threading
{
    /// <summary>
    /// Waits on a SemaphoreSlim and hands back a handle whose Dispose releases it, so a
    /// <c>using</c> block holds the semaphore for exactly its body.
    /// </summary>
    public static class SemaphoreSlimExtensions
    {
        /// <summary>
        /// Waits up to the timeout (-1 waits forever). Throws TimeoutException, naming the
        /// caller, when the semaphore is not obtained.
        /// </summary>
        public static IDisposable WaitForHandleOrThrow(this SemaphoreSlim semaphore, int timeoutMilliseconds, string callerName)
        {
            if (!semaphore.Wait(timeoutMilliseconds))
                throw new TimeoutException(callerName + ": timed out waiting for the semaphore");
            return new SemaphoreHandle(semaphore);
        }

        /// <summary>
        /// Waits up to the timeout (-1 waits forever). Returns null when the semaphore is not
        /// obtained, so <c>using</c> runs its body without holding it.
        /// </summary>
        public static IDisposable WaitForHandleOrNull(this SemaphoreSlim semaphore, int timeoutMilliseconds, string callerName)
        {
            if (!semaphore.Wait(timeoutMilliseconds))
                return null;
            return new SemaphoreHandle(semaphore);
        }

        private sealed class SemaphoreHandle : IDisposable
        {
            private SemaphoreSlim _Semaphore;

            public SemaphoreHandle(SemaphoreSlim semaphore)
            {
                _Semaphore = semaphore;
            }

            /// <summary>
            /// Releases once; a second Dispose does nothing.
            /// </summary>
            public void Dispose()
            {
                SemaphoreSlim semaphore = Interlocked.Exchange(ref _Semaphore, null);
                if (semaphore != null)
                    semaphore.Release();
            }
        }
    }
}
