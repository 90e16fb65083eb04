using System.Diagnostics;
using System.IO.Pipes;
using System.Text;
using Dratanor.ConnectionManager.WebPasswords.Common;
using Dratanor.ConnectionManager.WebPasswords.Common.Models;
using Newtonsoft.Json;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.WebPasswords;

// The native-messaging host (003 -> 009 -> 014) as the browser starts it: a process with the extension's
// origin as argument, length-prefixed JSON on stdin/stdout, and the main program on the named pipe.
// The host holds a machine-wide mutex and a fixed pipe name, so these tests run one after the other.
public sealed class NativeMessagingHostTests
{
    private const string Origin = "chrome-extension://hbgkmdejnhfpcoeainjcodbgmaokphle/";
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(25);

    [Fact]
    public async Task PipeClientAskingForTheExtensionGetsTheHostArguments()
    {
        using var host = Host.Start(Origin);
        using var client = await Client.Connect();

        await client.Send(MessageTypes.GetExtension);
        var ids = JsonConvert.DeserializeObject<string[]>(await client.ReadLine());

        Assert.Equal(new[] { Origin }, ids);
        // the clients look the arguments up in the shipped extensions.json
        var extension = ExtensionsHelper.FindExtensionById(null, ids);
        Assert.Equal(BrowserTypesEnum.Chrome, extension.BrowserType);
    }

    [Fact]
    public async Task DataMessageGoesToTheBrowserAndItsAnswerBackToTheClient()
    {
        using var host = Host.Start(Origin);
        using var client = await Client.Connect();
        var data = "{\"type\":\"launchSecret\",\"body\":{\"secretId\":7,\"launchUrl\":\"https://café.example/\"}}";

        await client.Send(MessageTypes.DataTransfer, data);
        var (prefix, body) = await host.ReadMessage();
        Assert.Equal(BitConverter.GetBytes(Encoding.UTF8.GetByteCount(data)), prefix);
        Assert.Equal(data, body);

        var answer = "{\"Type\":\"launchSecretResult\",\"Body\":{\"Error\":null}}";
        await host.WriteMessage(answer);
        Assert.Equal(answer, await client.ReadLine());
    }

    [Fact]
    public async Task CloseMessageLetsASecondClientConnect()
    {
        using var host = Host.Start(Origin);
        using (var first = await Client.Connect())
        {
            await first.Send(MessageTypes.CloseChannel);
            Assert.Null(await first.ReadLine());
        }

        using (var second = await Client.Connect())
        {
            await second.Send(MessageTypes.GetExtension);
            Assert.Equal($"[\"{Origin}\"]", await second.ReadLine());
        }

        // a line that is no message lets the client go, and the listener serves the next one
        using (var broken = await Client.Connect())
        {
            await broken.SendLine("not a message");
            Assert.Null(await broken.ReadLine());
        }

        // a client that leaves without the close message lets the next one connect too
        using var third = await Client.Connect();
        await third.Send(MessageTypes.GetExtension);
        Assert.Equal($"[\"{Origin}\"]", await third.ReadLine());
    }

    [Fact]
    public async Task NextDataMessageWhileTheBrowserHasNotAnsweredGivesTheClientTheTimeoutError()
    {
        using var host = Host.Start(Origin);
        using var client = await Client.Connect();

        await client.Send(MessageTypes.DataTransfer, null);
        Assert.Equal("{}", (await host.ReadMessage()).Body);
        await client.Send(MessageTypes.DataTransfer, "{\"n\":2}");

        var response = JsonConvert.DeserializeObject<WpfResponse>(await client.ReadLine());
        Assert.Equal("Error", response.Type);
        Assert.Equal("Cannot get response from extension. Check browser logs", response.Body.Error);
        Assert.Equal("{\"n\":2}", (await host.ReadMessage()).Body);
    }

    [Fact]
    public async Task HostEndsWhenTheBrowserClosesItsInput()
    {
        using var host = Host.Start(Origin);

        host.Process.StandardInput.Close();

        await host.Process.WaitForExitAsync().WaitAsync(Wait);
        Assert.Equal(0, host.Process.ExitCode);
        var log = File.ReadAllText(Path.Combine(host.AppData, "Dratanor/ConnectionManager/Logs/WebPasswords.log"));
        Assert.Contains("Empty message from extension. Application closed", log);
    }

    [Fact]
    public async Task SecondHostLeavesAtOnceAndTheFirstKeepsServing()
    {
        using var host = Host.Start(Origin);
        using var client = await Client.Connect();

        using var second = Host.Start("chrome-extension://second/");
        await second.Process.WaitForExitAsync().WaitAsync(Wait);

        await client.Send(MessageTypes.GetExtension);
        Assert.Equal($"[\"{Origin}\"]", await client.ReadLine());
    }

    private sealed class Host : IDisposable
    {
        public Process Process { get; private init; }
        public string AppData { get; private init; }

        public static Host Start(string origin)
        {
            var appData = Path.Combine(Path.GetTempPath(), "webpasswords-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appData);
            var dll = Path.Combine(AppContext.BaseDirectory, "Dratanor.ConnectionManager.WebPasswords.Win.dll");
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.ArgumentList.Add("exec");
            info.ArgumentList.Add(dll);
            info.ArgumentList.Add(origin);
            // the log goes to the AppData folder (XDG_CONFIG_HOME here), not to stdout
            info.Environment["XDG_CONFIG_HOME"] = appData;
            return new Host { Process = Process.Start(info), AppData = appData };
        }

        public async Task<(byte[] Prefix, string Body)> ReadMessage()
        {
            var stdout = Process.StandardOutput.BaseStream;
            var prefix = new byte[4];
            await stdout.ReadExactlyAsync(prefix).AsTask().WaitAsync(Wait);
            var body = new byte[BitConverter.ToInt32(prefix)];
            await stdout.ReadExactlyAsync(body).AsTask().WaitAsync(Wait);
            return (prefix, Encoding.UTF8.GetString(body));
        }

        public async Task WriteMessage(string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            var stdin = Process.StandardInput.BaseStream;
            await stdin.WriteAsync(BitConverter.GetBytes(bytes.Length));
            await stdin.WriteAsync(bytes);
            await stdin.FlushAsync();
        }

        public void Dispose()
        {
            try
            {
                Process.StandardInput.Close();
                if (!Process.WaitForExit(5000))
                {
                    Process.Kill();
                    Process.WaitForExit();
                }
            }
            finally
            {
                Process.Dispose();
                Directory.Delete(AppData, true);
            }
        }
    }

    private sealed class Client : IDisposable
    {
        // the main program's Json.NET defaults (010 AppSetup.InitializeLastChance): enum names, $type everywhere
        private static readonly JsonSerializerSettings MainProgramJson = new()
        {
            Converters = { new Newtonsoft.Json.Converters.StringEnumConverter() },
            TypeNameHandling = TypeNameHandling.All
        };

        private NamedPipeClientStream pipe;
        private StreamReader reader;
        private StreamWriter writer;

        public static async Task<Client> Connect()
        {
            var pipe = new NamedPipeClientStream(".", Consts.NamedPipesServerName, PipeDirection.InOut, PipeOptions.Asynchronous);
            await pipe.ConnectAsync((int)Wait.TotalMilliseconds);
            return new Client { pipe = pipe, reader = new StreamReader(pipe), writer = new StreamWriter(pipe) };
        }

        public Task Send(MessageTypes type, string data = null) =>
            SendLine(JsonConvert.SerializeObject(new ConnectionManagerMessage { Type = type, Data = data }, MainProgramJson));

        public async Task SendLine(string line)
        {
            await writer.WriteLineAsync(line);
            await writer.FlushAsync();
        }

        public Task<string> ReadLine() => reader.ReadLineAsync().WaitAsync(Wait);

        public void Dispose() => pipe.Dispose();
    }
}
