using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Holds time offset(tickssystemclocktime-secretservertime) for the secret server
    /// </summary>
    interface ISynchronizedDateTimeProvider
    {
        /// <summary>
        /// Gets synchonized UTC Time in ticks
        /// </summary>
        long UtcTicks { get; }

        /// <summary>
        /// Synchronize machine UTC time  with SecretServer
        /// </summary>
        Task SynchronizeWithSecretServerTime();
    }
}
