using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.RecentSecrets;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.Tests.Storage;
using Xunit;
using static Dratanor.ConnectionManager.Tests.Core.HostPlatform;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>The connection tree's jobs on the encrypted local storage created at the first start.</summary>
    [Collection("Mvx.IoCProvider")]
    public class ConnectionTreeTests
    {
        private const string Password = "Tree#Pass1";

        [Fact]
        public async Task FolderIsCreatedRenamedAndDeletedInTheTree()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-tree-").FullName;
            using (var host = await FirstStartAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var local = tree.Repositories.Single(r => r.IsLocalRepository);
                tree.SelectNodeCommand.Execute(local);
                Assert.True(tree.CreateFolderCommand.CanExecute());
                tree.CreateFolderCommand.Execute();
                var create = await host.Views.WaitFor<CreateFolderDialogViewModel>();
                create.Name = "Servers";
                create.ConfirmCommand.Execute();
                await Until(() => local.Folders.Any(f => f.Name == "Servers"));

                // the new folder is selected: the next one is created beside it from the repository
                Assert.Equal("Servers", tree.SelectedNode.Name);
                tree.SelectNodeCommand.Execute(local);
                tree.CreateFolderCommand.Execute();
                create = await host.Views.WaitFor<CreateFolderDialogViewModel>(vm => vm != create);
                create.Name = "Old";
                create.ConfirmCommand.Execute();
                await Until(() => local.Folders.Any(f => f.Name == "Old"));

                tree.SelectNodeCommand.Execute(await Read(() => local.Folders.Single(f => f.Name == "Servers")));
                tree.EditFolderCommand.Execute();
                var edit = await host.Views.WaitFor<EditFolderDialogViewModel>();
                edit.Name = "Production";
                edit.ConfirmCommand.Execute();
                await Until(() => local.Folders.Any(f => f.Name == "Production"));

                tree.SelectNodeCommand.Execute(await Read(() => local.Folders.Single(f => f.Name == "Old")));
                tree.DeleteFolderCommand.Execute();
                (await host.Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();
                await Until(() => local.Folders.All(f => f.Name != "Old"));
            }

            using (var host = await ReopenAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var local = tree.Repositories.Single(r => r.IsLocalRepository);
                Assert.Equal(new[] { "Production" }, await Read(() => local.Folders.Select(f => f.Name).ToList()));
            }
        }

        [Fact]
        public async Task RdpAndSshConnectionsAreCreatedInAFolderAndEdited()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-tree-").FullName;
            var keyFile = Path.Combine(AppContext.BaseDirectory, "Data", "Core", "tree_ed25519");
            using (var host = await FirstStartAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var folder = await CreateFolderAsync(host, tree, "Servers");

                tree.CreateRdpSecretCommand.Execute();
                var rdp = await host.Views.WaitFor<CreateRdpSecretDialogViewModel>();
                rdp.ConnectionName = "Web";
                rdp.ComputerName = "web01.example.test";
                rdp.SelectedCredential = CredentialsType.Embedded;
                rdp.UserName = "admin";
                rdp.SetPasswordCommand.Execute(StorageHost.Password("Rdp#Pass1"));
                rdp.SaveCommand.Execute();

                tree.CreateSshSecretCommand.Execute();
                var ssh = await host.Views.WaitFor<CreateSshSecretDialogViewModel>(vm => vm.GetType() == typeof(CreateSshSecretDialogViewModel));
                ssh.ConnectionName = "Bastion";
                ssh.ComputerName = "bastion.example.test";
                ssh.SelectedCredential = CredentialsType.Embedded;
                ssh.UserName = "ops";
                ssh.LocalPort = "15432";
                ssh.DestinationServer = "db.internal";
                ssh.DestinationPort = "5432";
                ssh.AddTunnelCommand.Execute();
                ssh.PrivateKeyFile = keyFile;
                ssh.SetPassphraseCommand.Execute(StorageHost.Password("Key#Pass1"));
                ssh.SaveCommand.Execute();

                var explorer = await host.Views.WaitFor<ExplorerViewModel>();
                await Until(() => explorer.Content.Count == 2);

                explorer.ItemSelectedCommand.Execute(await Read(() => explorer.Content.Single(i => i.Name == "Web")));
                explorer.EditSelectedItemCommand.Execute();
                var editRdp = await host.Views.WaitFor<EditRdpSecretDialogViewModel>();
                Assert.Equal("web01.example.test", editRdp.ComputerName);
                editRdp.ComputerName = "web02.example.test";
                editRdp.SaveCommand.Execute();
                await Until(() => explorer.Content.Any(i => (i.Entity as RdpSecret)?.ComputerName == "web02.example.test"));

                explorer.ItemSelectedCommand.Execute(await Read(() => explorer.Content.Single(i => i.Name == "Bastion")));
                explorer.EditSelectedItemCommand.Execute();
                var editSsh = await host.Views.WaitFor<EditSshSecretDialogViewModel>();
                Assert.Single(editSsh.Tunnels);
                editSsh.Port = "2222";
                editSsh.SaveCommand.Execute();
                await Until(() => explorer.Content.Any(i => (i.Entity as SshSecret)?.Port == "2222"));
            }

            using (var host = await ReopenAsync(dataFolder))
            {
                var explorer = await OpenFolderAsync(host, "Servers");
                await Until(() => explorer.Content.Count == 2);
                var web = Assert.IsType<RdpSecret>((await Read(() => explorer.Content.Single(i => i.Name == "Web"))).Entity);
                Assert.Equal("web02.example.test", web.ComputerName);
                var credentials = Assert.IsType<EmbededCredentials>(web.Credentials);
                Assert.Equal(("admin", "Rdp#Pass1"), (credentials.UserName, credentials.Password.GetPlainText()));
                var bastion = Assert.IsType<SshSecret>((await Read(() => explorer.Content.Single(i => i.Name == "Bastion"))).Entity);
                Assert.Equal("2222", bastion.Port);
                Assert.Equal((keyFile, "Key#Pass1"), (bastion.PrivateKeyFile, bastion.Passphrase.GetPlainText()));
                var tunnel = Assert.Single(bastion.Tunnels);
                Assert.Equal(("15432", "db.internal", "5432"), (tunnel.LocalPort, tunnel.DestinationServer, tunnel.DestinationPort));
            }
        }

        [Fact]
        public async Task ConnectionsAreDuplicatedAndMovedTheirCopyAndCutRefused()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-tree-").FullName;
            using (var host = await FirstStartAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var archive = await CreateFolderAsync(host, tree, "Archive");
                var servers = await CreateFolderAsync(host, tree, "Servers");
                await CreateRdpAsync(host, tree, "Web");
                var explorer = await host.Views.WaitFor<ExplorerViewModel>();
                await Until(() => explorer.Folder?.Name == "Servers" && explorer.Content.Count == 1);

                explorer.ItemSelectedCommand.Execute(await Read(() => explorer.Content.Single()));
                Assert.True(explorer.DuplicateCommand.CanExecute());
                explorer.DuplicateCommand.Execute();
                await Until(() => explorer.Content.Count == 2);

                // the original copied and the duplicate cut in the grid: copy and cut in the local storage need a
                // Professional licence, which the licence stand-in never grants
                explorer.ItemSelectedCommand.Execute(await Read(() => explorer.Content.First()));
                explorer.CopyCommand.Execute();
                var refused = await host.Views.WaitFor<ErrorDialogViewModel>();
                Assert.Equal("Copy in the local storage is not supported in the free version.", refused.Message);
                refused.OkCommand.Execute();
                var duplicate = await Read(() => explorer.Content.Last());
                explorer.ItemSelectedCommand.Execute(duplicate);
                explorer.CutCommand.Execute();
                refused = await host.Views.WaitFor<ErrorDialogViewModel>(vm => vm != refused);
                Assert.Equal("Cut in the local storage is not supported in the free version.", refused.Message);
                refused.OkCommand.Execute();
                Assert.False(explorer.PasteCommand.CanExecute() || tree.PasteCommand.CanExecute());

                // the duplicate dragged from the grid onto Archive in the tree, then Archive dragged onto Servers
                tree.SelectNodeCommand.Execute(archive);
                tree.MoveToSelectedCommand.Execute(duplicate);
                var store = host.Resolve<ILocalStorage>();
                await Until(() => store.GetSecrets().Count(s => s.ParentFolderId == archive.Id) == 1);
                tree.SelectNodeCommand.Execute(servers);
                tree.MoveToSelectedCommand.Execute(archive);
                await Until(() => servers.Folders.Any(f => f.Name == "Archive"));
                Assert.Equal(new[] { "Servers" }, await Read(() => tree.Repositories.Single(r => r.IsLocalRepository).Folders.Select(f => f.Name).ToList()));
            }

            using (var host = await ReopenAsync(dataFolder))
            {
                var explorer = await OpenFolderAsync(host, "Servers");
                await Until(() => explorer.Content.Count(i => i.Entity is RdpSecret) == 1);
                Assert.Single(explorer.Content, i => i.Entity is SecretFolder { Name: "Archive" });
                var tree = await host.Views.WaitFor<RepositoriesViewModel>();
                tree.SelectNodeCommand.Execute(await Read(() => tree.Repositories.Single(r => r.IsLocalRepository).Folders.Single().Folders.Single()));
                await Until(() => explorer.Folder?.Name == "Archive" && explorer.Content.Count == 1);
                Assert.All(explorer.Content, i => Assert.Equal("web01.example.test", ((RdpSecret)i.Entity).ComputerName));
            }
        }

        /// <summary>An RDP connection created with the tree's command in the selected folder.</summary>
        private static async Task CreateRdpAsync(HostPlatform host, RepositoriesViewModel tree, string name)
        {
            var shown = host.Views.Shown.Count;
            tree.CreateRdpSecretCommand.Execute();
            var rdp = await host.Views.WaitFor<CreateRdpSecretDialogViewModel>(vm => host.Views.Shown.IndexOf(vm) >= shown);
            rdp.ConnectionName = name;
            rdp.ComputerName = "web01.example.test";
            rdp.SaveCommand.Execute();
            await Until(() => !host.Views.IsOpen(rdp));
        }

        [Fact]
        public async Task FoldersRdpAndSshConnectionsAreEditedInBulk()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-tree-").FullName;
            using (var host = await FirstStartAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var sites = await CreateFolderAsync(host, tree, "Sites");
                await CreateFolderAsync(host, tree, "East", sites);
                await CreateFolderAsync(host, tree, "West", sites);
                tree.SelectNodeCommand.Execute(sites);
                await CreateRdpAsync(host, tree, "Rdp1");
                await CreateRdpAsync(host, tree, "Rdp2");
                await CreateSshAsync(host, tree, "Ssh1");
                await CreateSshAsync(host, tree, "Ssh2");
                var explorer = await host.Views.WaitFor<ExplorerViewModel>();
                await Until(() => explorer.Folder?.Name == "Sites" && explorer.Content.Count == 6);

                await EditInBulk<BulkEditFoldersDialogViewModel>(host, explorer, i => i.Entity is SecretFolder, bulk =>
                {
                    bulk.EditCredentials = true;
                    bulk.SelectedCredentialsType = bulk.ConnectionCredentials.Single(c => c.Field == CredentialsType.Embedded);
                    bulk.UserName.Value = "svc";
                    bulk.SaveCommand.Execute();
                });
                await EditInBulk<BulkEditRdpSecretsDialogViewModel>(host, explorer, i => i.Entity is RdpSecret, bulk =>
                {
                    Assert.Equal("web01.example.test", bulk.ComputerName.Value);
                    bulk.Port.Value = "3390";
                    bulk.SaveCommand.Execute();
                });
                await EditInBulk<BulkEditSshSecretsDialogViewModel>(host, explorer, i => i.Entity is SshSecret, bulk =>
                {
                    bulk.Port.Value = "2200";
                    bulk.SaveCommand.Execute();
                });
                await Until(() => explorer.Content.Count(i => (i.Entity as RdpSecret)?.Port == "3390" || (i.Entity as SshSecret)?.Port == "2200") == 4);

                // RDP and SSH connections selected together are not edited in bulk
                explorer.SetSelectedItemsCommand.Execute(await Read(() => explorer.Content.Where(i => i.Entity is Secret).ToList()));
                Assert.False(explorer.EditSelectedItemCommand.CanExecute());
            }

            using (var host = await ReopenAsync(dataFolder))
            {
                var explorer = await OpenFolderAsync(host, "Sites");
                await Until(() => explorer.Content.Count == 6);
                var entities = await Read(() => explorer.Content.Select(i => i.Entity).ToList());
                Assert.All(entities.OfType<SecretFolder>(), f => Assert.Equal("svc", Assert.IsType<EmbededCredentials>(f.Credentials).UserName));
                Assert.All(entities.OfType<RdpSecret>(), r => Assert.Equal("3390", r.Port));
                Assert.All(entities.OfType<SshSecret>(), r => Assert.Equal("2200", r.Port));
            }
        }

        /// <summary>The explorer's items matching <paramref name="which"/> selected together and edited in the bulk dialog.</summary>
        private static async Task EditInBulk<TDialog>(HostPlatform host, ExplorerViewModel explorer, Func<RepositoryEntityViewModel, bool> which, Action<TDialog> edit)
            where TDialog : class, MvvmCross.ViewModels.IMvxViewModel
        {
            explorer.SetSelectedItemsCommand.Execute(await Read(() => explorer.Content.Where(which).ToList()));
            Assert.True(explorer.EditSelectedItemCommand.CanExecute());
            explorer.EditSelectedItemCommand.Execute();
            var dialog = await host.Views.WaitFor<TDialog>();
            edit(dialog);
            await Until(() => !host.Views.IsOpen(dialog));
        }

        /// <summary>An SSH connection created with the tree's command in the selected folder.</summary>
        private static async Task CreateSshAsync(HostPlatform host, RepositoriesViewModel tree, string name)
        {
            var shown = host.Views.Shown.Count;
            tree.CreateSshSecretCommand.Execute();
            var ssh = await host.Views.WaitFor<CreateSshSecretDialogViewModel>(vm => host.Views.Shown.IndexOf(vm) >= shown);
            ssh.ConnectionName = name;
            ssh.ComputerName = "bastion.example.test";
            ssh.SaveCommand.Execute();
            await Until(() => !host.Views.IsOpen(ssh));
        }

        [Fact]
        public async Task FavouritesAreAddedAndRemoved()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-tree-").FullName;
            using (var host = await FirstStartAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var servers = await CreateFolderAsync(host, tree, "Servers");
                await CreateRdpAsync(host, tree, "Web");
                await CreateRdpAsync(host, tree, "Mail");
                var explorer = await host.Views.WaitFor<ExplorerViewModel>();
                await Until(() => explorer.Folder?.Name == "Servers" && explorer.Content.Count == 2);

                Assert.True(tree.AddFavoriteCommand.CanExecute());
                tree.AddFavoriteCommand.Execute();
                await Until(() => servers.IsFavorite);
                foreach (var item in await Read(() => explorer.Content.ToList()))
                    explorer.AddFavoriteCommand.Execute(item);
                await Until(() => explorer.Content.All(i => i.IsFavorite));
                explorer.RemoveFavoriteCommand.Execute(await Read(() => explorer.Content.Single(i => i.Name == "Mail")));
                await Until(() => !explorer.Content.Single(i => i.Name == "Mail").IsFavorite);

                var master = await host.Views.WaitFor<MasterViewModel>();
                master.FavoritesCommand.Execute();
                var favorites = await host.Views.WaitFor<FavoritesViewModel>();
                await Until(() => favorites.Content.Count == 2);
                Assert.Equal(new[] { "Servers", "Web" }, await Read(() => favorites.Content.Select(i => i.Name).OrderBy(n => n).ToList()));
            }

            using (var host = await ReopenAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                await Until(() => tree.Repositories.Single(r => r.IsLocalRepository).Folders.Any(f => f.Name == "Servers" && f.IsFavorite));
                var master = await host.Views.WaitFor<MasterViewModel>();
                master.FavoritesCommand.Execute();
                var favorites = await host.Views.WaitFor<FavoritesViewModel>();
                await Until(() => favorites.Content.Count == 2);

                // the folder taken out of the favourites from the tree
                tree.SelectNodeCommand.Execute(await Read(() => tree.Repositories.Single(r => r.IsLocalRepository).Folders.Single()));
                Assert.True(tree.RemoveFavoriteCommand.CanExecute());
                tree.RemoveFavoriteCommand.Execute();
                await Until(() => !tree.Repositories.Single(r => r.IsLocalRepository).Folders.Single().IsFavorite);
                var shown = host.Views.Shown.Count;
                master.FavoritesCommand.Execute();
                favorites = await host.Views.WaitFor<FavoritesViewModel>(vm => host.Views.Shown.IndexOf(vm) >= shown);
                await Until(() => favorites.Content.Count == 1 && favorites.Content[0].Name == "Web");
            }
        }

        [Fact]
        public async Task StartedSessionGoesToTheRecentList()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-tree-").FullName;
            using (var host = await FirstStartAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                await CreateFolderAsync(host, tree, "Servers");
                await CreateRdpAsync(host, tree, "Web");
                var explorer = await host.Views.WaitFor<ExplorerViewModel>();
                await Until(() => explorer.Folder?.Name == "Servers" && explorer.Content.Count == 1);

                explorer.ItemSelectedCommand.Execute(await Read(() => explorer.Content.Single()));
                // the explorer view runs this command on a double-click on any row
                explorer.FolderDoubleClickCommand.Execute();
                await host.Views.WaitFor<RdpSessionViewModel>();
                // the session manager records the connection once the session is shown
                await Until(() => host.Resolve<IRecentSecretProvider>().GetRecentSecrets().Any());

                var master = await host.Views.WaitFor<MasterViewModel>();
                master.RecentCommand.Execute();
                var recent = await host.Views.WaitFor<RecentConnectionsViewModel>();
                await Until(() => recent.Secrets?.Count == 1);
                Assert.Equal(("Web", SecretType.Rdp), (recent.Secrets[0].Name, recent.Secrets[0].Type));
            }

            using (var host = await ReopenAsync(dataFolder))
            {
                await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var master = await host.Views.WaitFor<MasterViewModel>();
                master.RecentCommand.Execute();
                var recent = await host.Views.WaitFor<RecentConnectionsViewModel>();
                Assert.Equal("Web", Assert.Single(recent.Secrets).Name);
            }
        }

        [Fact]
        public async Task SiblingFolderNameKeyPassphraseThatDoesNotFitAndUnconfirmedDeleteChangeNothing()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-tree-").FullName;
            using var host = await FirstStartAsync(dataFolder);
            var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
            var local = tree.Repositories.Single(r => r.IsLocalRepository);
            var servers = await CreateFolderAsync(host, tree, "Servers");

            tree.SelectNodeCommand.Execute(local);
            tree.CreateFolderCommand.Execute();
            var create = await host.Views.WaitFor<CreateFolderDialogViewModel>(vm => vm.Name == null);
            create.Name = "Servers";
            create.ConfirmCommand.Execute();
            await Until(() => create.HasErrors);
            Assert.True(host.Views.IsOpen(create));
            create.CancelCommand.Execute();

            tree.SelectNodeCommand.Execute(servers);
            tree.CreateSshSecretCommand.Execute();
            var ssh = await host.Views.WaitFor<CreateSshSecretDialogViewModel>();
            ssh.ConnectionName = "Bastion";
            ssh.ComputerName = "bastion.example.test";
            ssh.PrivateKeyFile = Path.Combine(AppContext.BaseDirectory, "Data", "Core", "tree_ed25519");
            ssh.SetPassphraseCommand.Execute(StorageHost.Password("not-the-key-passphrase"));
            ssh.SaveCommand.Execute();
            await Until(() => ssh.HasErrors);
            Assert.True(host.Views.IsOpen(ssh));
            ssh.CancelCommand.Execute();

            // the folder's deletion not confirmed
            tree.DeleteFolderCommand.Execute();
            var confirm = await host.Views.WaitFor<NotifyDialogViewModel>();
            confirm.CancelCommand.Execute();

            var explorer = await host.Views.WaitFor<ExplorerViewModel>();
            await Until(() => !host.Views.IsOpen(confirm) && explorer.Folder?.Name == "Servers");
            await host.Idle();
            Assert.Empty(explorer.Content);
            Assert.Equal(new[] { "Servers" }, await Read(() => local.Folders.Select(f => f.Name).ToList()));
            Assert.Same(servers, tree.SelectedNode);
        }

        /// <summary>A folder created with the tree's command under the selected node (the local repository if none).</summary>
        private static async Task<FolderViewModel> CreateFolderAsync(HostPlatform host, RepositoriesViewModel tree, string name, RepositoryEntityViewModel parent = null)
        {
            var local = tree.Repositories.Single(r => r.IsLocalRepository);
            tree.SelectNodeCommand.Execute(parent ?? local);
            var shown = host.Views.Shown.Count;
            tree.CreateFolderCommand.Execute();
            var create = await host.Views.WaitFor<CreateFolderDialogViewModel>(vm => host.Views.Shown.IndexOf(vm) >= shown);
            create.Name = name;
            create.ConfirmCommand.Execute();
            await Until(() => tree.SelectedNode?.Name == name);
            return (FolderViewModel)tree.SelectedNode;
        }

        /// <summary>The explorer showing the folder <paramref name="name"/> selected in the tree.</summary>
        private static async Task<ExplorerViewModel> OpenFolderAsync(HostPlatform host, string name)
        {
            var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
            var local = tree.Repositories.Single(r => r.IsLocalRepository);
            await Until(() => local.Folders.Any(f => f.Name == name));
            tree.SelectNodeCommand.Execute(await Read(() => local.Folders.Single(f => f.Name == name)));
            return await host.Views.WaitFor<ExplorerViewModel>(vm => vm.Folder?.Name == name);
        }

        /// <summary>The first start on <paramref name="dataFolder"/>: the encrypted local storage with its password.</summary>
        private static async Task<HostPlatform> FirstStartAsync(string dataFolder)
        {
            var host = await HostPlatform.StartAsync();
            await host.CreateEncryptedStorageAsync(dataFolder, Password);
            return host;
        }

        /// <summary>The program started again on the stored file, unlocked with its password.</summary>
        private static async Task<HostPlatform> ReopenAsync(string dataFolder)
        {
            var host = await HostPlatform.StartAsync(dataFolder, "--locked");
            var main = await host.Views.WaitFor<MainViewModel>();
            await host.Views.WaitFor<ActiveSessionsViewModel>();
            main.SharedCommands.UnlockApplicationCommand.Execute();
            var login = await host.Views.WaitFor<LoginLocalStorageDialogViewModel>();
            login.UpdateSecurePasswordCommand.Execute(StorageHost.Password(Password));
            login.StartCommand.Execute();
            return host;
        }

        private static async Task<T> Read<T>(Func<T> read)
        {
            var value = default(T);
            await Until(() => (value = read()) != null);
            return value;
        }
    }
}
