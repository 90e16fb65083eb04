using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Tests.SecretServer;
using Dratanor.ConnectionManager.Tests.Storage;
using Dratanor.ConnectionManager.Tests.Support;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Xunit;
using static Dratanor.ConnectionManager.Tests.Core.HostPlatform;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>The Secret Server job of the program: a server added in the configuration dialog, browsed, searched, edited, removed.</summary>
    [Collection("Mvx.IoCProvider")]
    public class SecretServerJobTests
    {
        /// <summary>Starts the program on a new encrypted local storage (first start); the stand-in is reached over http.</summary>
        private static async Task<(HostPlatform Host, MasterViewModel Master)> StartAsync()
        {
            var host = await HostPlatform.StartAsync();
            host.Settings.SetConfigPerUserValue(GeneralConfigKey.DisableSSHttpsCheck, "true");
            await host.CreateEncryptedStorageAsync(host.Settings.AppDataFolder, "Start#Pass1");
            var master = await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
            return (host, master);
        }

        /// <summary>The configuration command opens the create dialog (no server yet); the user walks its steps.</summary>
        private static async Task<ConfigurationSecretServersDialogViewModel> AddServerAsync(HostPlatform host, MasterViewModel master, string url)
        {
            master.ConfigurationsCommand.Execute();
            var create = await host.Views.WaitFor<CreateSecretServerDialogViewModel>();
            create.SSName = "Vault";
            create.SSUrl = url;
            create.NextCommand.Execute();
            await Until(() => create.CurrentStep == VaultCreatingSteps.SelectLoginType, () => create.ErrorMessage);
            Assert.Contains(SecretServerAuthType.Local, create.AuthTypes);
            create.AuthType = SecretServerAuthType.Local;
            create.NextCommand.Execute();
            await Until(() => create.CurrentStep == VaultCreatingSteps.Connecting);
            create.Username = "jdoe";
            create.SetPasswordCommand.Execute(StorageHost.Password("Winter-2026!"));
            create.ConnectCommand.Execute();
            await Until(() => create.CurrentStep == VaultCreatingSteps.SelectTemplates && create.FinishCommand.CanExecute(), () => create.ErrorMessage);
            Assert.Equal(3, create.SecretTemplates.Count);
            create.FinishCommand.Execute();
            return await host.Views.WaitFor<ConfigurationSecretServersDialogViewModel>();
        }

        [Fact]
        public async Task AddsAServerInTheConfigurationDialogAndBrowsesItsFolders()
        {
            using var server = new StandInServer();
            var (host, master) = await StartAsync();
            using var _ = host;

            var configuration = await AddServerAsync(host, master, server.Url);

            Assert.Equal("Vault", Assert.Single(configuration.SecretServers).Name);
            configuration.CloseCommand.Execute();
            var tree = await host.Views.WaitFor<RepositoriesViewModel>();
            await Until(() => tree.Repositories.Any(r => r.IsSecretServerRepository && r.Folders?.Count == 2), () => string.Join(",", tree.Repositories.Select(r => r.Name + ":" + r.Folders?.Count)));
            var vault = tree.Repositories.Single(r => r.IsSecretServerRepository);
            Assert.Equal(new[] { "Infrastructure", "Personal" }, vault.Folders.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Linux Servers", "Windows Servers" }, vault.Folders.Single(f => f.Name == "Infrastructure").Folders.Select(f => f.Name).OrderBy(n => n));

            // a folder of the tree shows its secrets in the explorer
            var linux = vault.Folders.Single(f => f.Name == "Infrastructure").Folders.Single(f => f.Name == "Linux Servers");
            var explorer = await SelectAsync(host, tree, linux);
            await Until(() => Names(explorer) == "app01 deploy,app02 deploy,db01 root", () => Names(explorer));

            // the server's root: the filter searches all its secrets
            explorer = await SelectAsync(host, tree, vault);
            await Until(() => explorer.Repository?.Id == vault.Id && explorer.Content.Count > 0, () => Names(explorer));
            explorer.FilterChangedCommand.Execute("deploy");
            await Until(() => Names(explorer) == "app01 deploy,app02 deploy", () => Names(explorer));

            // a found secret made a favourite shows in the favourites
            var secret = explorer.Content.First(c => c.Name == "app01 deploy");
            explorer.AddFavoriteCommand.Execute(secret);
            await Until(() => secret.IsFavorite);
            master.FavoritesCommand.Execute();
            var favorites = await host.Views.WaitFor<FavoritesViewModel>();
            await Until(() => Names(favorites) == "app01 deploy", () => Names(favorites));
        }

        [Fact]
        public async Task SearchesAgainAfterTheTokenExpiredWithoutAskingTheUser()
        {
            using var server = new StandInServer("--tokenLifetime", "2");
            var (host, master) = await StartAsync();
            using var _ = host;
            (await AddServerAsync(host, master, server.Url)).CloseCommand.Execute();
            var tree = await host.Views.WaitFor<RepositoriesViewModel>();
            await Until(() => tree.Repositories.Any(r => r.IsSecretServerRepository && r.Folders?.Count == 2));
            var explorer = await SelectAsync(host, tree, tree.Repositories.Single(r => r.IsSecretServerRepository));
            await Until(() => explorer.Repository?.IsSecretServerRepository == true && explorer.Content.Count > 0, () => Names(explorer));

            // the server's token runs out: the connection renews it with its refresh token (the password is not stored)
            var connection = host.Resolve<ISecretServerConnectionManager>().TryGetConnection((SecretServerRepository)explorer.Repository.Repository);
            var firstToken = connection.TokenCreatedOn;
            await Task.Delay(2500);
            explorer.FilterChangedCommand.Execute("root");

            await Until(() => Names(explorer) == "db01 root", () => Names(explorer));
            Assert.True(connection.TokenCreatedOn > firstToken);
            Assert.DoesNotContain(host.Views.Shown, vm => vm is ReconnectingSecretServerDialogViewModel || vm is ConnectSecretServerDialogViewModel);
        }

        [Fact]
        public async Task ChecksOutExtendsAndChecksInASecretFromTheExplorersRowMenu()
        {
            using var server = new StandInServer();
            var (host, master) = await StartAsync();
            using var _ = host;
            (await AddServerAsync(host, master, server.Url)).CloseCommand.Execute();
            var tree = await host.Views.WaitFor<RepositoriesViewModel>();
            await Until(() => tree.Repositories.Any(r => r.IsSecretServerRepository && r.Folders?.Count == 2));
            var windows = tree.Repositories.Single(r => r.IsSecretServerRepository).Folders.Single(f => f.Name == "Infrastructure").Folders.Single(f => f.Name == "Windows Servers");
            var explorer = await SelectAsync(host, tree, windows);
            await Until(() => explorer.Content.Any(c => c.Name == "sql01 service account"), () => Names(explorer));

            // a secret that requires check-out: Connect waits until the row menu's Check out has checked it out
            var row = (SecretServerSecretViewModel)explorer.Content.Single(c => c.Name == "sql01 service account");
            explorer.ItemSelectedCommand.Execute(row);
            await Until(() => row.AccessSecretError == AccessSecretError.SecretCheckoutPending, () => row.AccessSecretError.ToString());
            Assert.False(explorer.ConnectCommand.CanExecute());
            explorer.UnlockSecretCommand.Execute();
            (await host.Views.WaitFor<SecretCheckoutRequiredDialogViewModel>()).SubmitCommand.Execute();
            await Until(() => row.AccessSecretError == AccessSecretError.None && explorer.ConnectCommand.CanExecute(), () => row.AccessSecretError.ToString());

            // Extend check-out asks for a comment; Check in gives the secret back, and Refresh secret shows it must be checked out again
            explorer.ExtendCheckoutCommand.Execute();
            var comment = await host.Views.WaitFor<EnterTextDialogViewModel>();
            comment.Text = "maintenance window";
            comment.SaveCommand.Execute();
            await Until(() => row.SecretData?.CheckOutMinutesRemaining == 60, () => row.SecretData?.CheckOutMinutesRemaining.ToString());
            var checkedIn = false;
            explorer.SelectItemInteraction.Requested += (_, _) => checkedIn = true;
            explorer.CheckinCommand.Execute();
            await Until(() => checkedIn);
            explorer.RefreshSecretCommand.Execute();
            await Until(() => row.AccessSecretError == AccessSecretError.SecretCheckoutPending, () => row.AccessSecretError.ToString());
        }

        [Fact]
        public async Task AWrongPasswordKeepsTheCreateDialogOpenWithTheServersMessage()
        {
            using var server = new StandInServer();
            var (host, master) = await StartAsync();
            using var _ = host;
            master.ConfigurationsCommand.Execute();
            var create = await host.Views.WaitFor<CreateSecretServerDialogViewModel>();
            create.SSName = "Vault";
            create.SSUrl = server.Url;
            create.NextCommand.Execute();
            await Until(() => create.CurrentStep == VaultCreatingSteps.SelectLoginType, () => create.ErrorMessage);
            create.NextCommand.Execute();
            await Until(() => create.CurrentStep == VaultCreatingSteps.Connecting);
            create.Username = "jdoe";
            create.SetPasswordCommand.Execute(StorageHost.Password("wrong"));
            create.ConnectCommand.Execute();

            await Until(() => create.HasErrors && !create.Connecting, () => create.ErrorMessage);
            Assert.Contains("Login failed", create.ErrorMessage);
            Assert.Equal(VaultCreatingSteps.Connecting, create.CurrentStep);
            Assert.True(host.Views.IsOpen(create));
            Assert.Empty(host.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.SecretServer));
        }

        [Fact]
        public async Task EditsAndRemovesTheServerInTheConfigurationDialog()
        {
            using var server = new StandInServer();
            var (host, master) = await StartAsync();
            using var _ = host;
            var configuration = await AddServerAsync(host, master, server.Url);
            var tree = await host.Views.WaitFor<RepositoriesViewModel>();

            // edit: a new name, connected again with the credentials (this mode does not store them)
            configuration.EditCommand.Execute(configuration.SecretServers.Single());
            var edit = await host.Views.WaitFor<EditSecretServerDialogViewModel>();
            Assert.Equal("Vault", edit.SSName);
            Assert.Null(edit.Username);
            edit.SSName = "Vault West";
            edit.NextCommand.Execute();
            await Until(() => edit.CurrentStep == VaultCreatingSteps.Connecting, () => edit.ErrorMessage);
            edit.Username = "jdoe";
            edit.SetPasswordCommand.Execute(StorageHost.Password("Winter-2026!"));
            edit.ConnectCommand.Execute();
            await Until(() => edit.CurrentStep == VaultCreatingSteps.SelectTemplates && edit.FinishCommand.CanExecute(), () => edit.ErrorMessage);
            edit.FinishCommand.Execute();
            configuration = await host.Views.WaitFor<ConfigurationSecretServersDialogViewModel>(vm => vm != configuration);
            Assert.Equal("Vault West", configuration.SecretServers.Single().Name);
            await Until(() => tree.Repositories.Any(r => r.IsSecretServerRepository && r.Name == "Vault West"), () => string.Join(",", tree.Repositories.Select(r => r.Name)));

            // remove, confirmed
            configuration.RemoveCommand.Execute(configuration.SecretServers.Single());
            (await host.Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();
            await Until(() => configuration.SecretServers.Count == 0 && !tree.Repositories.Any(r => r.IsSecretServerRepository),
                () => string.Join(",", tree.Repositories.Select(r => r.Name)));
            Assert.Empty(host.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.SecretServer));
            configuration.CloseCommand.Execute();
        }

        [Fact]
        public async Task ARememberedCertificateErrorIsBypassedForThatCertificateOnly()
        {
            using var endpoint = new TlsEndpoint(TlsEndpoint.SelfSigned("localhost"));
            using var host = await HostPlatform.StartAsync();
            var tls = host.Resolve<ITlsValidatonManager>();

            // the server's self-signed certificate: the user goes on and has the decision remembered
            var accepted = tls.Validate(endpoint.Url);
            var question = await host.Views.WaitFor<NotifyDialogViewModel>();
            question.ConfirmCommand.Execute();
            (await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm != question)).ConfirmCommand.Execute();
            Assert.True((await accepted).BypassHttpsErrors);
            var asked = host.Views.Shown.OfType<NotifyDialogViewModel>().Count();
            Assert.True((await tls.Validate(endpoint.Url)).BypassHttpsErrors);
            Assert.Equal(asked, host.Views.Shown.OfType<NotifyDialogViewModel>().Count());

            // another self-signed certificate on the same host and port is asked about again
            endpoint.Certificate = TlsEndpoint.SelfSigned("localhost");
            var other = tls.Validate(endpoint.Url);
            await Until(() => host.Views.Shown.OfType<NotifyDialogViewModel>().Count() > asked);
            host.Views.Shown.OfType<NotifyDialogViewModel>().Last().CancelCommand.Execute();
            Assert.False((await other).IsSuccess);
        }

        /// <summary>
        /// A node selected in the tree opens the explorer on it, in the context tab: 010's AppPresenter closes the explorer
        /// shown there before (ITabViewModel.Close, which ends its subscriptions); the harness's presenter keeps them open.
        /// </summary>
        private static async Task<ExplorerViewModel> SelectAsync(HostPlatform host, RepositoriesViewModel tree, object node)
        {
            var shown = host.Views.Shown.OfType<ExplorerViewModel>().ToList();
            foreach (var previous in shown.Where(host.Views.IsOpen))
            {
                previous.Close();
                await host.Views.Close(previous);
            }

            tree.SelectNodeCommand.Execute(node);
            return await host.Views.WaitFor<ExplorerViewModel>(vm => !shown.Contains(vm));
        }

        private static string Names(ExplorerViewModelBase explorer) => string.Join(",", explorer.Content.Select(c => c.Name).OrderBy(n => n));
    }
}
