using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Storage
{
    [Collection("Mvx.IoCProvider")]
    public class ImportTests
    {
        private static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", "Storage", name);

        private static async Task<IExternalStorageContent> ReadAsync<TSettings>(StorageHost host, TSettings settings) where TSettings : StorageSettings
        {
            using var storage = host.External.OpenStorage(settings);
            return await storage.ReadAllContent();
        }

        private static string UserName(SecretRepositoryEntity entity) => (entity.Credentials as EmbededCredentials)?.UserName;

        [Fact]
        public async Task RdcManFile_GivesEveryServerWithInheritedCredentials()
        {
            using var host = new StorageHost();
            var content = await ReadAsync(host, new RdcManFile { Files = new List<string> { DataFile("lab.rdg") } });

            Assert.Equal(0, content.FailedToConvertRecordsCount);
            var secrets = content.Entities.Cast<RdpSecret>().ToDictionary(s => s.Name);
            Assert.Equal(new[] { "Web 1", "db1.lab", "gateway.lab", "web2.lab" }, secrets.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("web1.lab", secrets["Web 1"].ComputerName);
            Assert.Equal("webadmin", UserName(secrets["Web 1"]));
            Assert.Equal("webadmin", UserName(secrets["web2.lab"]));
            Assert.Null(secrets["gateway.lab"].Credentials);
            Assert.Equal("3389", secrets["gateway.lab"].Port);
            Assert.Equal(ColorDepth.High16, secrets["gateway.lab"].ColorDepth);

            var db = secrets["db1.lab"];
            Assert.Equal("opsuser", UserName(db));
            Assert.Equal("3390", db.Port);
            Assert.Equal(DesktopSize.Size1280x1024, db.DesktopSize);
            Assert.Equal(ColorDepth.True24, db.ColorDepth);
            Assert.True(db.RunAsAdmin);
            Assert.False(db.IsLocalClipboardEnabled);
            Assert.True(db.IsLocalPrinterEnabled);
            Assert.True(secrets["web2.lab"].IsLocalClipboardEnabled);

            // a server whose desktop size has no height still imports, as does every other server of the file
            var noHeight = Path.Combine(Directory.CreateTempSubdirectory("cm-import-").FullName, "noheight.rdg");
            File.WriteAllText(noHeight, File.ReadAllText(DataFile("lab.rdg")).Replace("1280 x 1024", "1280"));
            var withoutHeight = await ReadAsync(host, new RdcManFile { Files = new List<string> { noHeight } });
            Assert.Equal(4, withoutHeight.Entities.Count());
        }

        [Fact]
        public async Task RdpFile_Utf16_ImportsWithoutTheDpapiPasswordOffWindows()
        {
            using var host = new StorageHost();
            var content = await ReadAsync(host, new RdpFiles { Files = new List<string> { DataFile("host.rdp") } });

            var secret = Assert.IsType<RdpSecret>(Assert.Single(content.Entities));
            Assert.Equal("rdp-host.example:3390", secret.ComputerName);
            Assert.Equal(DesktopSize.Size1920x1080, secret.DesktopSize);
            Assert.Equal(ColorDepth.Deep, secret.ColorDepth);
            Assert.True(secret.IsLocalClipboardEnabled);
            Assert.True(secret.IsLocalPrinterEnabled);
            Assert.False(secret.IsLocalSmartCardsEnabled);
            Assert.True(secret.IsRecordAudio);
            var credentials = Assert.IsType<EmbededCredentials>(secret.Credentials);
            Assert.Equal("EXAMPLE\\alice", credentials.UserName);
            if (!OperatingSystem.IsWindows())
            {
                Assert.Null(credentials.Password);
            }
        }

        [Fact]
        public async Task CsvFile_WithColumnMapping_ImportsValidRows_AndReportsTheFailingOne()
        {
            using var host = new StorageHost();
            await host.Facade.CreateEncrypted(host.Folder, StorageHost.Password("pw"), "Local");
            var csvPath = Path.Combine(host.Folder, "servers.csv");
            File.Copy(DataFile("servers.csv"), csvPath);
            var csvFile = new CsvFile
            {
                Files = new List<string> { csvPath },
                HasHeader = true,
                Delimeter = ",",
                SecretType = SecretType.Any,
                Header = new[] { "", "Kind", "Title", "Host", "Port", "Login", "Secret", "Colors" },
                Mappings = new Dictionary<string, int> { ["Type"] = 0, ["Name"] = 1, ["ComputerName"] = 2, ["Port"] = 3, ["UserName"] = 4, ["Password"] = 5, ["ColorDepth"] = 6 },
            };

            var content = await ReadAsync(host, csvFile);
            var report = (IConversionReport)content;

            Assert.Equal(1, content.FailedToConvertRecordsCount);
            var rdp = Assert.IsType<RdpSecret>(content.Entities[0]);
            Assert.Equal(("Alpha", "alpha.example", ColorDepth.True24, "alice"), (rdp.Name, rdp.ComputerName, rdp.ColorDepth, UserName(rdp)));
            Assert.Equal("pw1", ((EmbededCredentials)rdp.Credentials).Password.GetPlainText());
            var ssh = Assert.IsType<SshSecret>(content.Entities[1]);
            Assert.Equal(("Beta", "22", "Consolas"), (ssh.Name, ssh.Port, ssh.Font));
            Assert.Contains(report.InvalidRows[2], e => e.Contains("deep"));

            var imported = await host.ExportImport.Import(content.Entities.Cast<Secret>());
            Assert.Equal(2, host.Storage.GetSecrets().Count());
            await host.External.FindReportForImport(csvFile).CreateFailedImportReport(csvPath, csvFile, content, imported);

            Assert.Equal(Path.Combine(host.Folder, "servers_errors.csv"), imported.PathToFailed);
            var lines = File.ReadAllLines(imported.PathToFailed);
            Assert.Equal("Kind,Title,Host,Port,Login,Secret,Colors,Errors", lines[0]);
            Assert.StartsWith("rdp,Gamma,gamma.example,3389,carol,pw3,deep,", Assert.Single(lines.Skip(1)));
        }
    }
}
