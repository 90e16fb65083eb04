/*
 * Reads and changes the log4net level for the whole application and stores the chosen level as a
 * per-user setting. SetLogLevel sets the root and every logger that already exists to the same
 * level. It then raises the configuration-changed notice and persists the value. The settings
 * service is resolved from the IoC container at construction, so it must be registered before this
 * class is created.
 */
using System.Linq;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Wpf.Utills;
using log4net.Repository.Hierarchy;
using MvvmCross;
using ConnectionManagerConstants = Dratanor.ConnectionManager.Common.Constants;
using Microsoft.Extensions.Logging;
using System;

namespace Dratanor.ConnectionManager.Wpf.Managers
{
    internal class LogLevelManager : ILogLevelManager
    {
        private readonly IAppSettings appSettings;

        public LogLevelManager()
        {
            appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();
        }

        /// <summary>
        /// The allowed levels are exactly the keys of the utility's level mapping.
        /// </summary>
        public LogLevel[] AllowedLogLevels => Log4netUtils.AllowedLogLevels.Keys.ToArray();

        public LogLevel GetCurrentLogLevel()
        {
            // Only the root level is read. A logger set separately afterward is not reflected
            // here.
            var logLevel = Log4netUtils.MapToLogLevel(((Hierarchy)log4net.LogManager.GetRepository()).Root.Level);
            return logLevel;
        }

        public Task SetLogLevel(LogLevel newLogLevel)
        {
            var hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
            var level = Log4netUtils.MapToLog4NetLevel(newLogLevel);
            hierarchy.Root.Level = level;

            foreach (log4net.Core.ILogger logger in hierarchy.GetCurrentLoggers())
            {
                ((Logger)logger).Level = level;
            }

            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);

            appSettings.SetConfigPerUserValue(ConnectionManagerConstants.GeneralConfigKey.LogLevel, newLogLevel.ToString());

            return Task.CompletedTask;
        }
    }
}
