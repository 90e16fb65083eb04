using AutoMapper;
using Dratanor.ConnectionManager.Common.Interfaces.RecentSecrets;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.Validation;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.Managers;
using DryIoc;
using Dratanor.ConnectionManager.SecretServer.Messages;
using MvvmCross.Plugin.Messenger;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>The connection tree and the explorer grid on a local store, as the user drives them.</summary>
    [Collection("Mvx.IoCProvider")]
    public class TreeAndExplorerTests
    {
        [Fact]
        public async Task Tree_CreateEditDeleteFolder()
        {
            using var host = await ExplorerHost.StartAsync();
            host.Dialogs["CreateFolderDialogViewModel"] = d => { d.Name = "Servers"; d.ConfirmCommand.Execute(); };
            await host.Tree.SelectNode(host.Local, false);

            host.Tree.CreateFolderCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Local.Folders.Count == 1);
            var folder = Assert.Single(host.Local.Folders);
            Assert.Equal("Servers", Assert.Single(host.Storage.GetFolders()).Name);

            host.Dialogs["EditFolderDialogViewModel"] = d => { d.Name = "Hosts"; d.ConfirmCommand.Execute(); };
            await host.Tree.SelectNode(folder, false);
            host.Tree.EditFolderCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Local.Folders.Any(f => f.Name == "Hosts"));
            Assert.Equal("Hosts", Assert.Single(host.Storage.GetFolders()).Name);

            await host.Tree.SelectNode(host.Local.Folders.Single(), false);
            host.Tree.DeleteFolderCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Local.Folders.Count == 0);
            Assert.Empty(host.Storage.GetFolders());
            Assert.Contains("NotifyDialogViewModel", host.Shown);
        }

        [Fact]
        public async Task Tree_CopyPasteAndFavorite_ShowTheCopyAndMarkTheFolder()
        {
            using var host = await ExplorerHost.StartAsync();
            var folder = host.AddFolder("Servers");
            await host.SelectAsync(folder.Id);

            host.Tree.CopyCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Container.Resolve<ICopyPasteManager>().HasData);
            await host.Tree.SelectNode(host.Local, false);
            host.Tree.PasteCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Local.Folders.Count == 2);

            Assert.Equal(2, host.Storage.GetFolders().Count(f => f.Name == "Servers"));
            Assert.Equal(2, host.Local.Folders.Count);

            await host.Tree.SelectNode(host.Local.GetFolderViewModel(folder.Id), false);
            host.Tree.AddFavoriteCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Storage.GetFolder(folder.Id).IsFavorite);
            Assert.True(host.Storage.GetFolder(folder.Id).IsFavorite);
        }

        [Fact]
        public async Task Explorer_CreateRdpAndSsh_TheGridShowsThemAndFilters()
        {
            using var host = await ExplorerHost.StartAsync();
            var folder = host.AddFolder("Servers");
            await host.SelectAsync(folder.Id);
            host.Dialogs["CreateRdpSecretDialogViewModel"] = d => { d.ConnectionName = "web"; d.ComputerName = "web01.example.com"; d.SaveCommand.Execute(); };
            host.Dialogs["CreateSshSecretDialogViewModel"] = d => { d.ConnectionName = "db"; d.ComputerName = "10.0.0.5:2222"; d.SaveCommand.Execute(); };

            host.Explorer.CreateRdpSecretCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Explorer.Content.Count == 1);
            host.Explorer.CreateSshSecretCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Explorer.Content.Count == 2);

            Assert.Equal(new[] { "db", "web" }, host.Storage.GetChildSecrets(folder).Select(s => s.Name).OrderBy(n => n));
            host.Explorer.FilterChangedCommand.Execute("we");
            await ExplorerHost.UntilAsync(() => host.Explorer.Content.Count == 1);
            Assert.Equal("web", Assert.Single(host.Explorer.Content).Name);
        }

        [Fact]
        public async Task Explorer_BulkEdit_SetsTheValueOnEverySelectedConnection()
        {
            using var host = await ExplorerHost.StartAsync();
            var folder = host.AddFolder("Servers");
            host.AddSecret(new RdpSecret { Name = "a", ComputerName = "a.example", Port = "3389" }, folder);
            host.AddSecret(new RdpSecret { Name = "b", ComputerName = "b.example", Port = "3390" }, folder);
            await host.SelectAsync(folder.Id);
            host.Dialogs["BulkEditRdpSecretsDialogViewModel"] = d =>
            {
                Assert.Null(d.Port.Value); // the two differ: no start value
                d.Port.Value = "4000";
                d.SaveCommand.Execute();
            };

            host.Explorer.SelectedItems = host.Explorer.Content.ToList();
            host.Explorer.EditSelectedItemCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Storage.GetSecrets().All(s => ((RdpSecret)s).Port == "4000"));

            Assert.All(host.Storage.GetSecrets(), s => Assert.Equal("4000", ((RdpSecret)s).Port));
            Assert.Equal(new[] { "a.example", "b.example" }, host.Storage.GetSecrets().Select(s => s.ComputerName).OrderBy(n => n));
        }

        [Fact]
        public async Task Explorer_CopyPasteDuplicateMoveDelete()
        {
            using var host = await ExplorerHost.StartAsync();
            var source = host.AddFolder("Source");
            var target = host.AddFolder("Target");
            host.AddSecret(new SshSecret { Name = "db", ComputerName = "db.example", Port = "22" }, source);
            await host.SelectAsync(source.Id);

            host.Explorer.SelectedItems = host.Explorer.Content.ToList();
            host.Explorer.CopyCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Container.Resolve<ICopyPasteManager>().HasData);
            host.Explorer.SelectedItems = null;
            host.Explorer.PasteCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Storage.GetSecrets().Count() == 2 && host.Explorer.Content.Count == 2);
            Assert.Equal(2, host.Storage.GetChildSecrets(source).Count());
            await Task.Delay(300); // the paste reloads the grid

            host.Explorer.SelectedItem = host.Explorer.Content.First();
            Assert.True(host.Explorer.DuplicateCommand.CanExecute(null));
            host.Explorer.DuplicateCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Storage.GetSecrets().Count() == 3);
            Assert.True(host.Storage.GetChildSecrets(source).Count() == 3, string.Join(",", host.Shown));

            await host.SelectAsync(source.Id);
            var moved = host.Explorer.Content.Take(2).ToList();
            host.Explorer.SelectedItem = host.Local.GetFolderViewModel(target.Id);
            host.Explorer.MoveToSelectedCommand.Execute(moved);
            await ExplorerHost.UntilAsync(() => host.Storage.GetChildSecrets(target).Count() == 2);
            Assert.True(host.Storage.GetChildSecrets(source).Count() == 1, string.Join(",", host.Shown));

            await host.SelectAsync(source.Id);
            host.Explorer.SelectedItems = host.Explorer.Content.ToList();
            host.Explorer.DeleteSelectedItemCommand.Execute();
            await ExplorerHost.UntilAsync(() => !host.Storage.GetChildSecrets(source).Any());
            Assert.Empty(host.Storage.GetChildSecrets(source));
        }

        [Fact]
        public async Task Explorer_ImportCsvWithColumnMappingAndRdpFile_ShowTheNotice()
        {
            using var host = await ExplorerHost.StartAsync();
            var folder = host.AddFolder("Imported");
            await host.SelectAsync(folder.Id);
            host.Dialogs["ImportCsvDialogViewModel"] = async d =>
            {
                d.File = ExplorerHost.DataFile("servers.csv");
                d.NextCommand.Execute();
                await ExplorerHost.UntilAsync(() => d.CurrentStep == 2);
                var columns = new Dictionary<string, string> { ["Name"] = "Title", ["ComputerName"] = "Host", ["Port"] = "Port" };
                foreach (var mapping in d.Mappings)
                {
                    if (columns.TryGetValue((string)mapping.SourceProperty, out var column))
                        mapping.TargetProperty = ((IEnumerable<dynamic>)d.TargetColumns).First(c => c.Name == column);
                }

                d.FinishCommand.Execute();
            };

            host.Explorer.ImportFromCsvCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Storage.GetChildSecrets(folder).Count() == 3);
            Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, host.Storage.GetChildSecrets(folder).Select(s => s.Name).OrderBy(n => n));

            host.Dialogs["ImportRdpDialogViewModel"] = d => { d.AddFilesCommand.Execute(new List<string> { ExplorerHost.DataFile("host.rdp") }); d.FinishCommand.Execute(); };
            host.Explorer.ImportFromRdpCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Storage.GetChildSecrets(folder).Count() == 4);
            Assert.Contains(host.Storage.GetChildSecrets(folder), s => s.ComputerName == "rdp-host.example:3390");
            Assert.Equal(2, host.Shown.Count(s => s == "ImportNotifyDialogViewModel"));
        }

        [Fact]
        public async Task Explorer_ExportSelected_WritesTheChosenFile()
        {
            using var host = await ExplorerHost.StartAsync();
            var folder = host.AddFolder("Servers");
            host.AddSecret(new RdpSecret { Name = "a", ComputerName = "a.example" }, folder);
            host.AddSecret(new RdpSecret { Name = "b", ComputerName = "b.example" }, folder);
            await host.SelectAsync(folder.Id);
            var file = host.TempFile("export.json");
            host.Dialogs["ExportEntityDialogViewModel"] = d => { d.ExportPath = file; d.ExportCommand.Execute(); };

            host.Explorer.SelectedItems = host.Explorer.Content.ToList();
            host.Explorer.ExportSelectedItemCommand.Execute();
            await ExplorerHost.UntilAsync(() => File.Exists(file));

            var text = File.ReadAllText(file);
            Assert.Contains("a.example", text);
            Assert.Contains("b.example", text);
        }

        [Fact]
        public async Task Explorer_LoadMore_ShowsTheNextPage()
        {
            using var host = await ExplorerHost.StartAsync();
            var folder = host.AddFolder("Many");
            for (var i = 0; i < 40; i++)
                host.AddSecret(new RdpSecret { Name = $"host{i:00}", ComputerName = $"h{i}.example" }, folder);
            await host.SelectAsync(folder.Id);
            await ExplorerHost.UntilAsync(() => host.Explorer.Content.Count == 30);
            Assert.Equal(30, host.Explorer.Content.Count);

            host.Explorer.LoadMoreCommand.Execute();
            await ExplorerHost.UntilAsync(() => host.Explorer.Content.Count == 40);
            Assert.Equal(40, host.Explorer.Content.Count);

            host.Explorer.RefreshCommand.Execute();
            await Task.Delay(200);
            Assert.DoesNotContain("ErrorDialogViewModel", host.Shown);
        }

        [Fact]
        public async Task Tree_RepositoryUnlocked_TheTreeShowsItsFoldersAgain()
        {
            using var host = await ExplorerHost.StartAsync();
            var old = host.Local;
            host.AddFolder("Servers");

            host.Container.Resolve<IMvxMessenger>().Publish(new RepositoryUnlockedMessage(this, old.Id));
            await ExplorerHost.UntilAsync(() => !ReferenceEquals(host.Local, old));

            Assert.NotSame(old, host.Local);
            Assert.Equal(old.Id, host.Local.Id);
            Assert.Equal("Servers", Assert.Single(host.Local.Folders).Name);
            Assert.NotNull(host.Local.ContentManager);
        }

        [Fact]
        public async Task RecentList_ShowsAnOpenedConnection_AHybridOneWithItsVault()
        {
            using var host = await ExplorerHost.StartAsync();
            var secret = host.AddSecret(new RdpSecret
            {
                Name = "web",
                ComputerName = "web.example",
                Credentials = new SecretServerCredentials { SecretId = "7", SecretName = "admin", SecretRepositoryId = host.Local.Id, SecretTemplateName = "Windows Account" },
            }, null);

            // a session records its connection as a recent secret, mapped as RecentSecretProfile does
            host.Container.Resolve<IRecentSecretProvider>().CreateRecentSecret(host.Container.Resolve<IMapper>().Map<RecentSecret>(secret));
            var recent = host.Container.Resolve<RecentConnectionsViewModel>();
            recent.ViewAppearing();

            var shown = Assert.Single(recent.Secrets);
            Assert.Equal("web", shown.Name);
            Assert.True(shown.Secret.IsHybridSecret);
            Assert.Equal("Windows Account", shown.Secret.SecretServerTempleteName);
            Assert.Equal("Local", shown.Secret.SecretServerRepositoryName);
        }

        [Theory]
        [InlineData("web01.example.com", true)]
        [InlineData("server01", true)]
        [InlineData("192.168.1.10", true)]
        [InlineData("rdp-host.example:3390", true)]
        [InlineData("fe80:0:0:0:0:0:0:1", true)]
        [InlineData("host name", false)]
        [InlineData("host:port", false)]
        [InlineData("", false)]
        public void HostName_IsValidatedWithAnOptionalPort(string computerName, bool valid)
        {
            Assert.Equal(valid, RegexValidations.IsValidHostName(computerName));
        }
    }
}
