using System.Collections.Concurrent;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Proxy;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using Dratanor.ConnectionManager.SecureStrings;
using Dratanor.ConnectionManager.Tests.SecretServer;
using Dratanor.ConnectionManager.Tests.Storage;
using Dratanor.ConnectionManager.Tests.Support;
using DryIoc;
using MvvmCross;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Rebex.Net;
using Xunit;
using static Dratanor.ConnectionManager.Tests.Core.HostPlatform;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>RDP and SSH sessions opened from the program's explorer, listed, closed; SSH logins against a real sshd.</summary>
    [Collection("Mvx.IoCProvider")]
    public sealed class SessionTests : IClassFixture<SshdFixture>
    {
        private readonly SshdFixture sshd;

        public SessionTests(SshdFixture sshd)
        {
            this.sshd = sshd;
        }

        [Fact]
        public async Task OpensLocalRdpAndSshSessionsListsThemAndClosesThem()
        {
            using var host = await StartLocalAsync();
            var (tree, folder) = await FolderAsync(host,
                new RdpSecret { Name = "web01", ComputerName = "web01.lab.test", Port = "3389", UserName = "administrator", Password = "Rdp-Pa55!".ToSecStr() },
                SshdSecret("db01"));

            tree.SelectNodeCommand.Execute(folder);
            tree.ConnectCommand.Execute();
            var rdp = await host.Views.WaitFor<RdpSessionViewModel>();
            var ssh = await host.Views.WaitFor<SshSessionViewModel>();

            // the views connect: the RDP control reports its connection, the SSH terminal logs in as SshControl does
            rdp.ConnectionSuccededCommand.Execute();
            var asked = host.Views.Shown.OfType<NotifyDialogViewModel>().Count();
            var login = LoginAsync(ssh.SshSecret);
            var fingerprint = await WaitForNew<NotifyDialogViewModel>(host, asked);
            Assert.Contains($"host {sshd.Host} presented an unknown public key with the fingerprint {sshd.HostKeyFingerprint}", fingerprint.Title);
            fingerprint.ConfirmCommand.Execute();
            Assert.True((await login).IsConnected, sshd.Log);
            ssh.ConnectionSuccededCommand.Execute();

            (await host.Views.WaitFor<MasterViewModel>()).ActiveSessionsCommand.Execute();
            var active = await host.Views.WaitFor<ActiveSessionsViewModel>();
            await Until(() => active.Sessions.Count == 2);
            Assert.Equal(new[] { "db01", "web01" }, active.Sessions.Select(s => s.SessionViewModel.Secret.Name).Order());
            var stored = File.ReadAllText(Path.Combine(host.Settings.AppDataFolder, host.Settings.PublicKeyFingerprintStorageFileName));
            Assert.Equal(sshd.HostKeyFingerprint, JsonConvert.DeserializeObject<ConcurrentDictionary<string, string>>(stored)[$"{sshd.Host}:{sshd.Port}"]);

            rdp.CloseCommand.Execute();
            await Until(() => active.Sessions.Count == 1 && !host.Views.IsOpen(rdp));
            Assert.Equal("db01", active.Sessions.Single().SessionViewModel.Secret.Name);
            Assert.True(host.Views.IsOpen(ssh));

            // a session picked in the list is brought to the front
            active.OpenSessionCommand.Execute(active.Sessions.Single());
            await host.Views.WaitFor<ActiveSessionViewModel>(vm => vm.SessionId == ssh.SessionId);
        }

        [Fact]
        public async Task SshGroupLogsInWithPasswordAndKeyAndSendsACommandToEachMember()
        {
            using var host = await StartLocalAsync();
            var (tree, folder) = await FolderAsync(host, SshdSecret("app01"), SshdSecret("app02", withKey: true),
                new RdpSecret { Name = "web01", ComputerName = "web01.lab.test" });

            tree.SelectNodeCommand.Execute(folder);
            tree.CreateSshGroupCommand.Execute();
            var group = await host.Views.WaitFor<SshGroupViewModel>();
            await Until(() => host.Views.Shown.OfType<SshSessionViewModel>().Count() == 2);
            var members = host.Views.Shown.OfType<SshSessionViewModel>().OrderBy(s => s.SshSecret.Name).ToList();
            var sent = new List<(string Session, string[] Command)>();
            foreach (var member in members)
                member.ExecuteCommandInteraction.Requested += (_, e) => { lock (sent) sent.Add((member.SshSecret.Name, e.Value)); };

            // the first login asks to accept the host key; the second finds it recorded and asks nothing
            var asked = host.Views.Shown.OfType<NotifyDialogViewModel>().Count();
            var login = LoginAsync(members[0].SshSecret);
            (await WaitForNew<NotifyDialogViewModel>(host, asked)).ConfirmCommand.Execute();
            Assert.True((await login).IsConnected, sshd.Log);
            Assert.True((await LoginAsync(members[1].SshSecret)).IsConnected, sshd.Log);
            Assert.Equal(asked + 1, host.Views.Shown.OfType<NotifyDialogViewModel>().Count());
            members.ForEach(m => m.ConnectionSuccededCommand.Execute());

            await Until(() => group.Sessions.Count == 2);
            Assert.Equal("Lab", group.Text);
            Assert.Empty(host.Views.Shown.OfType<RdpSessionViewModel>());
            group.ExecuteCommandsCommand.Execute(new[] { "uptime" });
            await Until(() => sent.Count == 2);
            Assert.Equal(new[] { "app01", "app02" }, sent.Select(c => c.Session).Order());
            Assert.All(sent, c => Assert.Equal(new[] { "uptime" }, c.Command));

            // the user closes both members, one right after the other
            members.ForEach(m => m.CloseCommand.Execute());
            await Until(() => group.Sessions.Count == 0 && !host.Resolve<ISessionManager>().GetSessions().Any());
        }

        [Fact]
        public async Task ARefusedHostKeyOrAWrongPasswordLeavesTheSessionLoggedOutAndTheErrorClosesIt()
        {
            using var host = await StartLocalAsync();
            var wrong = SshdSecret("db01");
            wrong.Password = "wrong".ToSecStr();
            var (tree, folder) = await FolderAsync(host, wrong);
            tree.SelectNodeCommand.Execute(folder);
            tree.ConnectCommand.Execute();
            var ssh = await host.Views.WaitFor<SshSessionViewModel>();
            var asked = host.Views.Shown.OfType<NotifyDialogViewModel>().Count();

            var refused = LoginAsync(ssh.SshSecret);
            (await WaitForNew<NotifyDialogViewModel>(host, asked)).CancelCommand.Execute();
            await Assert.ThrowsAsync<InvalidOperationException>(() => refused);
            Assert.Null(host.Resolve<IPublicKeyFingerprintStorageManager>().Get($"{sshd.Host}:{sshd.Port}"));

            var login = LoginAsync(ssh.SshSecret);
            (await WaitForNew<NotifyDialogViewModel>(host, asked + 1)).ConfirmCommand.Execute();
            await Assert.ThrowsAnyAsync<Exception>(() => login);

            // SshControl reports the failed login to its session, the user reads the error, the session closes
            ssh.ConnectionErrorCommand.Execute("Permission denied");
            var error = await host.Views.WaitFor<ErrorDialogViewModel>();
            Assert.Equal("Permission denied", error.Message);
            error.OkCommand.Execute();
            await Until(() => !host.Views.IsOpen(ssh));
            Assert.Empty(host.Resolve<ISessionManager>().GetSessions());
        }

        [Fact]
        public async Task OpensRdpAndSshSessionsOfSecretServerSecretsWithTheirDecryptedArgumentsAndEndsThemOnClose()
        {
            using var server = new StandInServer();
            using var host = await StartLocalAsync();
            var repository = host.Resolve<ISecretRepositoriesProvider>().CreateRepository(SecretServerHost.Repository(server.Url));
            var secrets = host.Resolve<ISecretServerSecretManager>();
            var sessions = host.Resolve<ISessionManager>();
            (await host.Views.WaitFor<MasterViewModel>()).ActiveSessionsCommand.Execute();
            var active = await host.Views.WaitFor<ActiveSessionsViewModel>();

            // the explorer's Connect on the vault's secrets, opened with their launchers
            await sessions.CreateSession(await secrets.AccessSecretWizard(new SecretServerSecret { Id = "101", Name = "web01 administrator", SecretRepositoryId = repository.Id }));
            await sessions.CreateSession(await secrets.AccessSecretWizard(new SecretServerSecret { Id = "201", Name = "db01 root", SecretRepositoryId = repository.Id }));
            var rdp = await host.Views.WaitFor<SecretServerRdpSessionViewModel>();
            var ssh = await host.Views.WaitFor<SecretServerSshSessionViewModel>();
            rdp.ConnectionSuccededCommand.Execute();
            ssh.ConnectionSuccededCommand.Execute();

            Assert.Equal(("web01.corp.example.test", "administrator", "CORP", "Rdp-Pa55!"),
                (rdp.RdpSecret.ComputerName, rdp.RdpSecret.UserName, rdp.RdpSecret.Domain, rdp.RdpSecret.Password.GetPlainText()));
            Assert.Equal(("db01.corp.example.test", "root", "22", "Ssh-Pa88!"),
                (ssh.SshSecret.ComputerName, ssh.SshSecret.UserName, ssh.SshSecret.Port, ssh.SshSecret.Password.GetPlainText()));
            // the open list takes each session in as it connects
            await Until(() => active.Sessions.Count == 2);

            rdp.CloseCommand.Execute();
            await Until(() => active.Sessions.Count == 1 && !host.Views.IsOpen(rdp));
            Assert.True((await SessionStatus(host, server, rdp.SecretSession)).IsTerminate);
            Assert.False((await SessionStatus(host, server, ssh.SecretSession)).IsTerminate);

            // a launcher with a prompted field: the computer the user answers is the one the session opens
            var opening = sessions.CreateSession(await secrets.AccessSecretWizard(new SecretServerSecret { Id = "403", Name = "lab01 local admin", SecretRepositoryId = repository.Id }));
            var prompt = await host.Views.WaitFor<LauncherPromptFieldValueDialogViewModel>();
            Assert.Equal("Machine*", prompt.FieldName);
            prompt.ComputerName = "lab01.corp.example.test";
            prompt.ConnectCommand.Execute();
            await opening;
            var lab = await host.Views.WaitFor<SecretServerRdpSessionViewModel>(vm => vm != rdp);
            Assert.Equal(("lab01.corp.example.test", "labadmin"), (lab.RdpSecret.ComputerName, lab.RdpSecret.UserName));
        }

        [Fact]
        public async Task SshGroupOfSecretServerSecretsOpensEachWithItsSshLauncher()
        {
            using var server = new StandInServer();
            using var host = await StartLocalAsync();
            var repository = host.Resolve<ISecretRepositoriesProvider>().CreateRepository(SecretServerHost.Repository(server.Url));
            var secrets = new[] { ("202", "app01 deploy"), ("203", "app02 deploy") }
                .Select(s => new SecretServerSecret { Id = s.Item1, Name = s.Item2, SecretRepositoryId = repository.Id }).ToList();

            await host.Resolve<ISecretGroupManager>().OpenSshGroup(secrets, "Linux");
            var group = await host.Views.WaitFor<SshGroupViewModel>();
            await Until(() => host.Views.Shown.OfType<SecretServerSshSessionViewModel>().Count() == 2);
            var members = host.Views.Shown.OfType<SecretServerSshSessionViewModel>().ToList();
            members.ForEach(m => m.ConnectionSuccededCommand.Execute());

            await Until(() => group.Sessions.Count == 2);
            Assert.Equal(new[] { "app01.corp.example.test", "app02.corp.example.test" }, members.Select(m => m.SshSecret.ComputerName).Order());
            Assert.All(members, m => Assert.Equal(group.Group.Id, m.Group.Id));
        }

        [Fact]
        public async Task ClosingTheMainWindowWithOpenSessionsEndsThemOnlyWhenTheUserConfirms()
        {
            using var server = new StandInServer();
            using var host = await StartLocalAsync();
            var repository = host.Resolve<ISecretRepositoriesProvider>().CreateRepository(SecretServerHost.Repository(server.Url));
            var opened = await host.Resolve<ISecretServerSecretManager>().AccessSecretWizard(new SecretServerSecret { Id = "201", Name = "db01 root", SecretRepositoryId = repository.Id });
            await host.Resolve<ISessionManager>().CreateSession(opened);
            var ssh = await host.Views.WaitFor<SecretServerSshSessionViewModel>();
            ssh.ConnectionSuccededCommand.Execute();
            var main = await host.Views.WaitFor<MainViewModel>();
            var closing = new List<string>();
            main.CancelCloseWindowInteraction.Requested += (_, _) => closing.Add("cancelled");
            main.CloseWindowInteraction.Requested += (_, _) => closing.Add("closed");
            var asked = host.Views.Shown.OfType<NotifyDialogViewModel>().Count();

            var cancel = main.CloseWindowCommand.ExecuteAsync(true);
            (await WaitForNew<NotifyDialogViewModel>(host, asked)).CancelCommand.Execute();
            await cancel;
            Assert.Equal(new[] { "cancelled" }, closing);
            Assert.False((await SessionStatus(host, server, ssh.SecretSession)).IsTerminate);

            var confirm = main.CloseWindowCommand.ExecuteAsync(true);
            (await WaitForNew<NotifyDialogViewModel>(host, asked + 1)).ConfirmCommand.Execute();
            await confirm;
            Assert.Equal(new[] { "cancelled", "closed" }, closing);
            Assert.True((await SessionStatus(host, server, ssh.SecretSession)).IsTerminate);
            Assert.Empty(host.Resolve<ISessionManager>().GetSessions());
        }

        private static async Task<SessionStatusResultV2> SessionStatus(HostPlatform host, StandInServer server, ISecretSession session)
        {
            using var scope = host.Resolve<IResolverContext>().OpenScope();
            var soap = scope.Resolve<ISoapServiceClient>();
            soap.Url = new Uri(new Uri(server.Url), "webservices/launcher/4").ToString();
            return await soap.UpdateSessionStatusResult(session.SecretServerSessionId);
        }

        private SshSecret SshdSecret(string name, bool withKey = false) => new SshSecret
        {
            Name = name,
            ComputerName = sshd.Host,
            Port = sshd.Port.ToString(),
            UserName = sshd.User,
            Password = withKey ? null : sshd.Password.ToSecStr(),
            PrivateKeyFile = withKey ? sshd.PrivateKeyPath : null,
            Passphrase = withKey ? sshd.PrivateKeyPassphrase.ToSecStr() : null,
        };

        /// <summary>What SshControl does when its session view model is shown: logs in through Core's SshLoginManager over Rebex.</summary>
        private static Task<Ssh> LoginAsync(SshSecret secret)
        {
            var loginManager = Mvx.IoCProvider.Create<ISshLoginManager>();
            var timeout = Mvx.IoCProvider.GetSingleton<IAppSettings>().SSHConnectionTimeout * 1000;
            return Task.Run(() => loginManager.SshLogin(secret, (_, _) => { }, new RebexSshProxy(new Ssh { Timeout = timeout })));
        }

        /// <summary>Starts the program on a new data folder and goes through the first start (an encrypted local storage).</summary>
        private static async Task<HostPlatform> StartLocalAsync()
        {
            var host = await HostPlatform.StartAsync();
            await host.CreateEncryptedStorageAsync(Directory.CreateTempSubdirectory("cm-core-sessions-").FullName, "Session#Pass1");
            await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
            await host.Views.WaitFor<ExplorerViewModel>();
            return host;
        }

        /// <summary>A folder of the local storage holding <paramref name="secrets"/>, as the repository tree shows it.</summary>
        private static async Task<(RepositoriesViewModel Tree, FolderViewModel Folder)> FolderAsync(HostPlatform host, params Secret[] secrets)
        {
            var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
            var repository = tree.Repositories.Single(r => r.IsLocalRepository);
            tree.SelectNodeCommand.Execute(repository);
            var folder = await repository.Adapter.CreateFolder(new SecretFolder { Name = "Lab", SecretRepositoryId = repository.Id });
            foreach (var secret in secrets)
            {
                secret.ParentFolderId = folder.Id;
                secret.SecretRepositoryId = repository.Id;
                await repository.Adapter.CreateSecret(secret);
            }

            tree.RefreshRepositoryCommand.Execute();
            await Until(() => repository.Folders.Any(f => f.Name == "Lab"));
            return (tree, repository.Folders.Single(f => f.Name == "Lab"));
        }

        /// <summary>Waits for a dialog of type T shown after the first <paramref name="shownBefore"/> of them.</summary>
        private static async Task<T> WaitForNew<T>(HostPlatform host, int shownBefore) where T : class, IMvxViewModel
        {
            await Until(() => host.Views.Shown.OfType<T>().Count() > shownBefore);
            return host.Views.Shown.OfType<T>().ElementAt(shownBefore);
        }
    }
}
