using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.Tests.Storage;
using Xunit;
using static Dratanor.ConnectionManager.Tests.Core.HostPlatform;

namespace Dratanor.ConnectionManager.Tests.Core
{
    [Collection("Mvx.IoCProvider")]
    public class ExplorerTests
    {
        private const string Password = "Grid#Pass1";

        private static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", "Storage", name);

        [Fact]
        public async Task ExplorerGridImportsFiltersPagesExportsAndImportsAgain()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-grid-").FullName;
            // servers.csv (two good rows, one with a bad colour depth) and 30 more good rows: more than a page of the grid
            var csv = Path.Combine(dataFolder, "servers.csv");
            File.WriteAllLines(csv, File.ReadAllLines(DataFile("servers.csv")).Concat(Enumerable.Range(1, 30).Select(i => $"ssh,Node {i:00},node{i}.example,22,ops,pw,")));

            using (var host = await FirstStartAsync(dataFolder))
            {
                var repositories = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                repositories.SelectNodeCommand.Execute(repositories.Repositories.Single(r => r.IsLocalRepository));
                var grid = await host.Views.WaitFor<ExplorerViewModel>(vm => vm.Repository?.IsLocalRepository == true);

                // CSV with the column mapping dialog, then the import notice
                grid.ImportFromCsvCommand.Execute();
                var csvDialog = await host.Views.WaitFor<ImportCsvDialogViewModel>();
                // a file that cannot be read keeps the dialog on its first step with the error
                csvDialog.File = Path.Combine(dataFolder, "missing.csv");
                csvDialog.NextCommand.Execute();
                await Until(() => csvDialog.HasErrors);
                Assert.Equal(1, csvDialog.CurrentStep);
                csvDialog.File = csv;
                csvDialog.SecretType = SecretType.Any;
                csvDialog.NextCommand.Execute();
                await Until(() => csvDialog.CurrentStep == 2);
                // the type, name and host columns are not mapped by their header names: the import waits for the mapping
                Assert.False(csvDialog.FinishCommand.CanExecute());
                var columns = new Dictionary<string, string> { ["Type"] = "Kind", ["Name"] = "Title", ["ComputerName"] = "Host", ["Port"] = "Port", ["UserName"] = "Login", ["Password"] = "Secret", ["ColorDepth"] = "Colors" };
                foreach (var mapping in csvDialog.Mappings.Where(m => columns.ContainsKey(m.SourceProperty)))
                    mapping.TargetProperty = csvDialog.TargetColumns.Single(c => c.Name == columns[mapping.SourceProperty]);
                Assert.True(csvDialog.FinishCommand.CanExecute());
                csvDialog.FinishCommand.Execute();
                await Notice(host, success: 32, failed: 1);
                await Until(() => grid.ItemsCount == 32 && grid.Content.Count == 30);

                // load more: the rest of the page
                grid.LoadMoreCommand.Execute();
                await Until(() => grid.Content.Count == 32);

                // .rdp files (UTF-16) in the .rdp dialog
                grid.ImportFromRdpCommand.Execute();
                var rdpDialog = await host.Views.WaitFor<ImportRdpDialogViewModel>();
                rdpDialog.AddFilesCommand.Execute(new List<string> { DataFile("host.rdp") });
                rdpDialog.FinishCommand.Execute();
                await Notice(host, success: 1, failed: 0);

                // an RDCMan file picked in the file dialog, from the tree's menu
                Assert.True(repositories.ImportFromRdcManCommand.CanExecute());
                repositories.ImportFromRdcManCommand.Execute();
                var fileDialog = await host.Views.WaitFor<SelectFileDialogViewModel>();
                Assert.Contains("rdg", fileDialog.FileExtensions);
                fileDialog.SelectFilesCommand.Execute(new List<string> { DataFile("lab.rdg") });
                await Notice(host, success: 4, failed: 0);
                await Until(() => grid.ItemsCount == 37);

                // filter (on the names)
                grid.TextForFiltering = "lab";
                await Until(() => Names(grid).SequenceEqual(new[] { "db1.lab", "gateway.lab", "web2.lab" }), () => string.Join(",", Names(grid)));
                Assert.Equal(3, grid.ItemsCount);

                // export the selected items, delete them, import them again
                grid.SetSelectedItemsCommand.Execute(grid.Content.ToList());
                Assert.True(grid.ExportSelectedItemCommand.CanExecute());
                grid.ExportSelectedItemCommand.Execute();
                var exportDialog = await host.Views.WaitFor<ExportEntityDialogViewModel>();
                var exported = Path.Combine(dataFolder, "lab.json");
                exportDialog.ExportPath = exported;
                exportDialog.ExportCommand.Execute();
                await Until(() => File.Exists(exported) && !host.Views.IsOpen(exportDialog));

                grid.DeleteSelectedItemCommand.Execute();
                (await host.Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();
                await Until(() => grid.Content.Count == 0, () => string.Join(",", Names(grid)));

                grid.ImportFromJsonCommand.Execute();
                fileDialog = await host.Views.WaitFor<SelectFileDialogViewModel>(vm => vm.FileExtensions.Contains("json"));
                fileDialog.SelectFilesCommand.Execute(new List<string> { exported });
                await Notice(host, success: 3, failed: 0);

                // the import shows the folder again (unfiltered)
                await Until(() => grid.ItemsCount == 37 && grid.TextForFiltering == "", () => string.Join(",", Names(grid)));

                // refresh: the grid shows what the storage holds now (a connection removed by another writer)
                var store = host.Resolve<ILocalStorage>();
                store.DeleteSecret(store.GetSecrets().Single(s => s.Name == "Node 30"));
                store.Save();
                grid.RefreshCommand.Execute();
                await Until(() => grid.ItemsCount == 36, () => string.Join(",", Names(grid)));

                // a Remote Desktop Manager CSV export picked in the file dialog
                grid.ImportFromDevolutionsCommand.Execute();
                fileDialog = await host.Views.WaitFor<SelectFileDialogViewModel>(vm => vm.FileExtensions.Contains("csv"));
                fileDialog.SelectFilesCommand.Execute(new List<string> { DataFile("devolutions.csv") });
                await Notice(host, success: 2, failed: 0);
                await Until(() => grid.ItemsCount == 38, () => string.Join(",", Names(grid)));
            }

            // the stored file, reloaded by the program started again (locked) and unlocked
            using (var host = await HostPlatform.StartAsync(dataFolder, "--locked"))
            {
                var main = await host.Views.WaitFor<MainViewModel>();
                await host.Views.WaitFor<ActiveSessionsViewModel>();
                main.SharedCommands.UnlockApplicationCommand.Execute();
                var login = await host.Views.WaitFor<LoginLocalStorageDialogViewModel>();
                login.UpdateSecurePasswordCommand.Execute(StorageHost.Password(Password));
                login.StartCommand.Execute();
                var repositories = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                repositories.SelectNodeCommand.Execute(repositories.Repositories.Single(r => r.IsLocalRepository));
                var grid = await host.Views.WaitFor<ExplorerViewModel>(vm => vm.Repository?.IsLocalRepository == true);
                await Until(() => grid.ItemsCount == 38 && grid.Content.Count == 30, () => string.Join(",", Names(grid)));
                var alpha = Assert.IsType<RdpSecret>(grid.Content.Single(e => e.Name == "Alpha").Entity);
                Assert.Equal(("alpha.example", ColorDepth.True24, "pw1"), (alpha.ComputerName, alpha.ColorDepth, ((EmbededCredentials)alpha.Credentials).Password.GetPlainText()));
                grid.TextForFiltering = "lab";
                await Until(() => grid.ItemsCount == 3, () => string.Join(",", Names(grid)));
                Assert.Equal(new[] { "db1.lab", "gateway.lab", "web2.lab" }, Names(grid));
                var db = Assert.IsType<RdpSecret>(grid.Content.Single(e => e.Name == "db1.lab").Entity);
                // what the export does not hold comes from the user's connection settings
                Assert.Equal(("db1.lab", "3390", ColorDepth.Deep, DesktopSize.Responsive), (db.ComputerName, db.Port, db.ColorDepth, db.DesktopSize));
                grid.TextForFiltering = "File server";
                await Until(() => grid.ItemsCount == 1, () => string.Join(",", Names(grid)));
                var files = Assert.IsType<RdpSecret>(grid.Content.Single().Entity);
                Assert.Equal(("files.example.test", "3390", "CORP\\dave", "pw4"), (files.ComputerName, files.Port, ((EmbededCredentials)files.Credentials).UserName, ((EmbededCredentials)files.Credentials).Password.GetPlainText()));
            }
        }

        [Fact]
        public async Task ImportOfAFileThatIsNoExport_ShowsTheImportErrorAndAddsNothing()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-grid-").FullName;
            using var host = await FirstStartAsync(dataFolder);
            var repositories = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
            repositories.SelectNodeCommand.Execute(repositories.Repositories.Single(r => r.IsLocalRepository));
            var grid = await host.Views.WaitFor<ExplorerViewModel>(vm => vm.Repository?.IsLocalRepository == true);

            grid.ImportFromJsonCommand.Execute();
            var fileDialog = await host.Views.WaitFor<SelectFileDialogViewModel>();
            fileDialog.SelectFilesCommand.Execute(new List<string> { DataFile("servers.csv") });

            var error = await host.Views.WaitFor<ErrorDialogViewModel>();
            Assert.StartsWith("Import failed.", error.Message);
            Assert.DoesNotContain(host.Views.Shown, vm => vm is ImportNotifyDialogViewModel);
            Assert.Empty(host.Resolve<ILocalStorage>().GetSecrets());
            Assert.Empty(grid.Content);
        }

        private static string[] Names(ExplorerViewModel grid) => grid.Content.Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();

        private static async Task Notice(HostPlatform host, int success, int failed)
        {
            var notice = await host.Views.WaitFor<ImportNotifyDialogViewModel>();
            Assert.Equal((success, failed), (notice.SuccessCount, notice.FailedCount));
            notice.OkCommand.Execute();
            await Until(() => !host.Views.IsOpen(notice));
        }

        /// <summary>The first start on <paramref name="dataFolder"/> with an encrypted local storage.</summary>
        private static async Task<HostPlatform> FirstStartAsync(string dataFolder)
        {
            var host = await HostPlatform.StartAsync();
            await host.CreateEncryptedStorageAsync(dataFolder, Password);
            return host;
        }
    }
}
