/*
 * Supplies a UTC tick count that advances with a Stopwatch from a base captured by the sync call.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;

namespace Dratanor.ConnectionManager.SecretServer
{
    class SynchronizedDateTimeProvider : ISynchronizedDateTimeProvider
    {
        private readonly Stopwatch stopwatch = new Stopwatch();
        private long startPoint;

        public Task SynchronizeWithSecretServerTime()
        {
            startPoint = DateTime.UtcNow.Ticks;
            stopwatch.Reset();
            stopwatch.Start();

            return Task.FromResult(0);
        }

        /// <summary>
        /// Before the sync call this yields zero, since startPoint is 0 and the stopwatch has not
        /// started.
        /// </summary>
        public long UtcTicks => startPoint + stopwatch.Elapsed.Ticks;
    }
}
