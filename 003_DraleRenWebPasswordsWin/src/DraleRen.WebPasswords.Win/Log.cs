/*
 * Adapts log4net to the core ILog interface: the constructor sets up log4net, then each method
 * forwards its message to one logger.
 */
using Dratanor.ConnectionManager.WebPasswords.Core;
using log4net;
using log4net.Config;
using log4net.Util;
using System;

namespace Dratanor.ConnectionManager.WebPasswords.Win
{
    class Log : Core.ILog
    {
        private readonly log4net.ILog log;
        public Log()
        {
            // Set before Configure so the configuration read next can use the application data
            // folder through this property.
            GlobalContext.Properties["AppData"] = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            XmlConfigurator.Configure();
            this.log = LogManager.GetLogger(typeof(Log));
        }

        public void Debug(string message)
        {
            this.log.Debug(message);
        }

        public void Error(string message, Exception ex)
        {
            this.log.Error(message, ex);
        }

        public void Info(string message)
        {
            this.log.Info(message);
        }
    }
}
