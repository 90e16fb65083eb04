/*
 * Runs the host process: a named mutex allows only one instance, then the named-pipe server
 * starts, and a loop passes each message read from the extension on standard input to the pipe
 * client until an empty message arrives.
 */
using System;
using System.Threading;

namespace Dratanor.ConnectionManager.WebPasswords.Core
{
    public class Main
    {
        public static void Start(ILog log, string[] args)
        {
            try
            {
                bool createdNew;
                var mutex = new Mutex(true, "Dratanor.ConnectionManager.WebPasswords.Win", out createdNew);

                // Another process already owns the mutex, so this one exits at once.
                if (!createdNew)
                {
                    mutex.Close();
                    return;
                }

                log.Info("Application started");
                log.Debug("Args: " + string.Join(",", args));

                var extensionId = "";
                var nativeMessagingHostListener = new NativeMessagingHostListener(log, extensionId);

                var namedPipesServer = new NamedPipesServer(nativeMessagingHostListener, log, args);
                // Not awaited: it returns at its first pending wait, so the pipe loop keeps
                // running while this thread blocks on standard input.
                namedPipesServer.ListenForCM();

                while (true)
                {
                    log.Debug("Main cycle. Before reading."); 
                    var message = nativeMessagingHostListener.ReadMessage();
                    // ReadMessage yields an empty string when standard input closes and null on a
                    // read error, and either one ends the host.
                    if (string.IsNullOrEmpty(message))
                    {
                        log.Info("Empty message from extension. Application closed");
                        namedPipesServer.Stop();
                        break;
                    }
                 
                    namedPipesServer.RespondToCM(message);
                    log.Debug("Main cycle. Before sleeping."); 
                    Thread.Sleep(500);
                }

                // Keeps the mutex reachable until the loop ends, so it is not collected and
                // released while the host runs.
                GC.KeepAlive(mutex);
            }
            catch (Exception ex)
            {
                log.Error("Fatal error", ex);
            }
        }
    }
}
