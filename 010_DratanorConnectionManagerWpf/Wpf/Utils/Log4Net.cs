using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Microsoft.Extensions.Logging;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using ILoggerFactory = Microsoft.Extensions.Logging.ILoggerFactory;

namespace Dratanor.ConnectionManager.Wpf.Utills
{
    /// <summary>Maps the program's log levels to log4net's and moves the log files into the data folder.</summary>
    public static class Log4netUtils
    {
        public static readonly Dictionary<LogLevel, Level> AllowedLogLevels = new Dictionary<LogLevel, Level>
        {
            { LogLevel.Trace, Level.Trace },
            { LogLevel.Debug, Level.Debug },
            { LogLevel.Information, Level.Info },
            { LogLevel.Warning, Level.Warn },
            { LogLevel.Error, Level.Error },
            { LogLevel.Critical, Level.Critical }
        };

        public static Level MapToLog4NetLevel(LogLevel logLevel)
        {
            return AllowedLogLevels.TryGetValue(logLevel, out var level) ? level : Level.Off;
        }

        public static LogLevel MapToLogLevel(Level level)
        {
            var found = AllowedLogLevels.Where(p => p.Value == level).Select(p => (LogLevel?)p.Key).FirstOrDefault();
            return found ?? LogLevel.None;
        }

        /// <summary>Points every file appender at the same file name in the Logs folder of the data folder.</summary>
        public static void UpdateLogFileLocation(string appDataFolder)
        {
            if (string.IsNullOrWhiteSpace(appDataFolder))
                return;

            foreach (var appender in LogManager.GetRepository().GetAppenders().OfType<FileAppender>())
            {
                appender.File = Path.Combine(appDataFolder, "Logs", Path.GetFileName(appender.File));
                appender.ActivateOptions();
            }
        }
    }

    /// <summary>Microsoft.Extensions.Logging loggers that write through log4net (created by AppSetup).</summary>
    public sealed class Log4NetLoggerProvider : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName)
        {
            return new Log4NetLogger(LogManager.GetLogger(typeof(Log4NetLoggerProvider).Assembly, categoryName));
        }

        public void Dispose()
        {
        }
    }

    public sealed class Log4NetLoggerFactory : ILoggerFactory
    {
        private readonly List<ILoggerProvider> providers = new List<ILoggerProvider> { new Log4NetLoggerProvider() };

        public ILogger CreateLogger(string categoryName)
        {
            return providers.Count == 1
                ? providers[0].CreateLogger(categoryName)
                : new AggregateLogger(providers.Select(p => p.CreateLogger(categoryName)).ToList());
        }

        public void AddProvider(ILoggerProvider provider)
        {
            providers.Add(provider);
        }

        public void Dispose()
        {
            foreach (var provider in providers)
                provider.Dispose();
        }

        private sealed class AggregateLogger : ILogger
        {
            private readonly List<ILogger> loggers;

            public AggregateLogger(List<ILogger> loggers)
            {
                this.loggers = loggers;
            }

            public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

            public bool IsEnabled(LogLevel logLevel) => loggers.Any(l => l.IsEnabled(logLevel));

            public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
            {
                foreach (var logger in loggers)
                    logger.Log(logLevel, eventId, state, exception, formatter);
            }
        }
    }

    internal sealed class Log4NetLogger : ILogger
    {
        private readonly ILog log;

        public Log4NetLogger(ILog log)
        {
            this.log = log;
        }

        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel)
        {
            return logLevel != LogLevel.None && log.Logger.IsEnabledFor(Log4netUtils.MapToLog4NetLevel(logLevel));
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;
            log.Logger.Log(typeof(Log4NetLogger), Log4netUtils.MapToLog4NetLevel(logLevel), formatter(state, exception), exception);
        }
    }
}
