using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Dratanor.ConnectionManager.Tests.SecretServer
{
    /// <summary>Starts the Secret Server stand-in (stubs/SecretServer) as a process on a free 127.0.0.1 port.</summary>
    public sealed class StandInServer : IDisposable
    {
        private readonly Process process;

        public StandInServer(params string[] arguments)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = $"http://127.0.0.1:{port}/";

            var output = new DirectoryInfo(AppContext.BaseDirectory);
            var dll = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "stubs", "SecretServer", "bin",
                output.Parent.Name, output.Name, "SecretServer.StandIn.dll");
            var data = Path.Combine(AppContext.BaseDirectory, "Data", "SecretServer", "secretserver-data.json");
            var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (var argument in new[] { dll, "--port", port.ToString(), "--data", data }.Concat(arguments))
            {
                start.ArgumentList.Add(argument);
            }

            process = Process.Start(start);
            using var http = new HttpClient();
            for (var i = 0; i < 100; i++)
            {
                try
                {
                    if (http.GetAsync(Url + "health").Result.IsSuccessStatusCode)
                    {
                        return;
                    }
                }
                catch (AggregateException)
                {
                }

                Thread.Sleep(100);
            }

            Dispose();
            throw new InvalidOperationException("The Secret Server stand-in did not start: " + process.StandardError.ReadToEnd());
        }

        public string Url { get; }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }

            process.Dispose();
        }
    }
}
