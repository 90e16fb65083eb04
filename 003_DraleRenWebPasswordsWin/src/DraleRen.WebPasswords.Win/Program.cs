/*
 * Starts the core application, handing it a log4net-backed logger and the command-line arguments.
 */
using Dratanor.ConnectionManager.WebPasswords.Core;

namespace Dratanor.ConnectionManager.WebPasswords.Win
{
    class Program
    {
        static void Main(string[] args)
        {
            Core.Main.Start(new Log(), args);
        }
    }
}
