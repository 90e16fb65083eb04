/*
 * Bridges one named-pipe client and the browser extension. ListenForCM accepts a client and reads
 * JSON lines. A DataTransfer line is forwarded to the extension and starts a 30-second timer. Main
 * later passes the extension's reply to RespondToCM, which cancels that timer and writes the reply
 * to the pipe. If the timer elapses first, an error response is written instead. The waiting token
 * source is the shared state that links these steps, and the semaphore serialises writes to the
 * pipe.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.WebPasswords.Common;
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.WebPasswords.Core
{
    class NamedPipesServer
    {
        private NativeMessagingHostListener nativeMessagingHostListener;
        private CancellationTokenSource mainServerCancellationTokenSource;
        /// <summary>
        /// Non-null while a forwarded DataTransfer is waiting for the extension's reply, and
        /// cleared by RespondToCM.
        /// </summary>
        private CancellationTokenSource responseWaitingCancellationTokenSource;
        private NamedPipeServerStream server;
        private StreamReader reader;
        private StreamWriter writer;
        private ILog log;
        private string[] args;

        /// <summary>
        /// One slot, so replies from Main's thread and timeout errors from timer continuations
        /// never interleave on the pipe.
        /// </summary>
        private SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public NamedPipesServer(NativeMessagingHostListener nativeMessagingHostListener, ILog log, string[] args)
        {
            this.nativeMessagingHostListener = nativeMessagingHostListener;
            this.args = args;

            mainServerCancellationTokenSource = new CancellationTokenSource();

            // -1 means the maximum allowed number of server instances, and Asynchronous opens the
            // pipe for the overlapped I/O that the async calls below use.
            server = new NamedPipeServerStream("Dratanor.ConnectionManager.WebPasswords.Win", PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

            reader = new StreamReader(server);
            // RespondToCM writes through this writer.
            writer = new StreamWriter(server);
            this.log = log;
            log.Info("Named Pipes server created");
        }

        /// <summary>
        /// ListenForCM's loop condition, its connection wait and its delay all observe this token,
        /// and its catch filter lets the resulting cancellation end that task.
        /// </summary>
        public void Stop()
        {
            mainServerCancellationTokenSource.Cancel();
        }

        public async Task RespondToCM(string data)
        {
            // Cancelling here stops WaitForResponse from sending a timeout after a real reply.
            // When ResponseTimeout calls this, it also clears the elapsed timer's source, so the
            // next DataTransfer finds no previous message.
            if (responseWaitingCancellationTokenSource != null)
            {
                responseWaitingCancellationTokenSource.Cancel();
                responseWaitingCancellationTokenSource = null;
            }
            
            log.Debug("Named Pipes message for client arrived. IsConnected: " + server.IsConnected);
            // With no client connected, the data is dropped.
            if (server.IsConnected)
            {
                try
                {
                    // The wait sits inside try, so finally always frees the slot once it is taken.
                    await semaphore.WaitAsync();
                    await writer.WriteLineAsync(data);
                    await writer.FlushAsync();
                    log.Debug("Named Pipes message for client delivered");

                }
                finally
                {
                    semaphore.Release();
                }
              
            }
        }

        private async Task ResponseTimeout()
        {
            log.Debug("Named Pipes response timeout");
            // Serialised into a JSON error object of type "Error" and sent like any other reply.
            var data = new WpfResponse
            {
                Type = "Error",
                Body = new WpfResponseBody
                {
                    Error = "Cannot get response from extension. Check browser logs"
                }
            };

            await RespondToCM(JsonConvert.SerializeObject(data));
        }

        private async Task WaitForResponse()
        {
            try
            {
                // Stored in the field so that RespondToCM can cancel this particular wait.
                responseWaitingCancellationTokenSource = new CancellationTokenSource();
                // If the wait is cancelled, Task.Delay throws, the empty catch swallows it, and no
                // timeout is sent.
                await Task.Delay(30000, responseWaitingCancellationTokenSource.Token);
                await ResponseTimeout();

            }
            catch
            {

            }
        }

        public async Task ListenForCM()
        {
            // Disposing these readers when the loop ends also disposes the pipe stream they wrap.
            using (StreamReader reader = new StreamReader(server))
            using (StreamWriter writer = new StreamWriter(server))
            {
                while (!mainServerCancellationTokenSource.IsCancellationRequested)
                {
                    log.Debug("Named Pipes waiting for client");
                    // After a Disconnect, IsConnected is false and the loop waits for a new
                    // client; otherwise it reads the next line from the current one.
                    if (!server.IsConnected)
                    {

                        await server.WaitForConnectionAsync(mainServerCancellationTokenSource.Token);
                    }
                    log.Debug("Named Pipes client connected");

                    try
                    {
                        // ReadLineAsync returns null once the client closes its end.
                        var line = await reader.ReadLineAsync();

                        if (line == null)
                        {
                            log.Debug("Named Pipes client empty message");
                            server.Disconnect();
                            // Pauses 500 ms before accepting again, and Stop can cut the pause
                            // short.
                            await Task.Delay(500, mainServerCancellationTokenSource.Token);
                        }
                        else
                        {
                            // Invalid JSON or a literal null throws into the catch below, which
                            // drops the client. Type values other than the three cases are
                            // ignored.
                            var cmMessage = JsonConvert.DeserializeObject<ConnectionManagerMessage>(line);
                            switch (cmMessage.Type)
                            {
                                case MessageTypes.CloseChannel:
                                    log.Debug("Named Pipes CloseChannel message");

                                    server.Disconnect();
                                    log.Debug("Named Pipes client disconnected");

                                    break;

                                case MessageTypes.DataTransfer:
                                    log.Debug("Named Pipes DataTransfer message begin");
                                    // If a previous request is still pending, its timeout error
                                    // goes to the client first. That call also cancels and clears
                                    // the old timer.
                                    if (responseWaitingCancellationTokenSource == null)
                                    {
                                        log.Debug("Named Pipes no prev message");

                                    }
                                    else
                                    {
                                        log.Debug("Named Pipes with prev message");
                                        await ResponseTimeout();
                                    
                                    }

                                    log.Debug("Named Pipes DataTransfer message before sending");
                                    // Writes only the Data payload to standard output for the
                                    // extension.
                                    nativeMessagingHostListener.SendMessage(cmMessage.Data);
                                    // Not awaited, so the timer runs while the loop reads further
                                    // lines.
                                    WaitForResponse();
                                    log.Debug("Named Pipes DataTransfer message before sent");
                              
                                    break;

                                case MessageTypes.GetExtension:
                                    log.Debug("Named Pipes client GetExtenson message");

                                    // Replies with the host's command-line arguments as a JSON
                                    // array: arguments a and b become ["a","b"].
                                    await RespondToCM(JsonConvert.SerializeObject(args));
                                    break;
                            }
                        }
                    }
                    catch (Exception e) when (!mainServerCancellationTokenSource.IsCancellationRequested)
                    {
                        log.Error("Named Pipes client message failed", e);
                        if (server.IsConnected)
                        {
                            server.Disconnect();
                        }
                    }
                }
            }
        }
    }
}
