/*
 * Contract that exposes a set of allowed log levels and reads or asynchronously sets the current
 * level.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public interface ILogLevelManager
    {
        LogLevel[] AllowedLogLevels { get; }

        LogLevel GetCurrentLogLevel();
        Task SetLogLevel(LogLevel newLogLevel);
    }
}
