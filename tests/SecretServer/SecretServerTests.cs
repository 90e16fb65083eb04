using System.ComponentModel;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Constants;
using Dratanor.ConnectionManager.SecretServer.Exceptions;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecureStrings;
using DryIoc;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.SecretServer
{
    public sealed class StandInFixture : IDisposable
    {
        public StandInServer Server { get; } = new StandInServer();

        public void Dispose() => Server.Dispose();
    }

    /// <summary>The jobs of the Secret Server client (001) against the stand-in Secret Server.</summary>
    [Collection("Mvx.IoCProvider")]
    public sealed class SecretServerTests : IClassFixture<StandInFixture>, IDisposable
    {
        private readonly StandInServer server;
        private readonly SecretServerHost host = new SecretServerHost();

        public SecretServerTests(StandInFixture fixture)
        {
            server = fixture.Server;
        }

        public void Dispose() => host.Dispose();

        private async Task<ISecretServerDataProvider> ConnectedProvider(SecretServerRepository repository)
        {
            var provider = host.Resolve<ISecretServerDataProvider>();
            await provider.Connect(repository);
            return provider;
        }

        private async Task<ISecretRepositoryAdapter> ConnectedAdapter(SecretServerRepository repository)
        {
            var adapter = host.Container.Resolve<ISecretRepositoryAdapter>(nameof(SecretRepositoryType.SecretServer));
            await adapter.Connect(repository);
            return adapter;
        }

        [Fact]
        public async Task ConnectsWithUserNameAndPasswordAndReadsTheCurrentUser()
        {
            var provider = await ConnectedProvider(SecretServerHost.Repository(server.Url));

            var user = provider.GetCurrentUser();

            Assert.Equal("2", user.Id);
            Assert.Equal("jdoe", user.Name);
            Assert.Equal("jdoe@example.test", user.Email);
        }

        [Fact]
        public async Task RecognizesTheVaultTypeByItsHealthCheck()
        {
            Assert.Equal(VaultType.SecretServerOnPrem, await host.Resolve<ISecretServerConnectionManager>().GetVaultType(server.Url));
        }

        [Fact]
        public async Task ReadsTheActiveTicketSystems()
        {
            var provider = await ConnectedProvider(SecretServerHost.Repository(server.Url));

            var ticketSystems = await provider.GetTicketSystems();

            Assert.Equal("Service Desk", Assert.Single(ticketSystems).Name);
        }

        [Fact]
        public async Task RefusesAWrongPassword()
        {
            var repository = SecretServerHost.Repository(server.Url, password: "Summer-2026!");
            var connection = await host.Resolve<ISecretServerConnectionManager>().CreateConnection(repository);

            var error = await Assert.ThrowsAsync<ConnectionErrorFromServerException>(() => connection.ConnectToSecretServer(repository));

            Assert.Equal("Login failed.", error.Message);
            Assert.Null(connection.User);
        }

        [Fact]
        public async Task RefreshesAnExpiredTokenWithTheRefreshToken()
        {
            using var shortTokens = new StandInServer("--tokenLifetime", "3");
            var repository = SecretServerHost.Repository(shortTokens.Url);
            repository.StoreCredentialsInLocalStorage = false;
            var provider = await ConnectedProvider(repository);
            var connection = host.Resolve<ISecretServerConnectionManager>().TryGetConnection(repository);
            var firstToken = connection.TokenCreatedOn;
            await Task.Delay(3500);

            // the stored password is dropped after the login: only the refresh token can renew the session
            var templates = await provider.GetSecretTemplates();

            Assert.Contains(templates, t => t.Name == "Windows Account");
            Assert.True(connection.TokenCreatedOn > firstToken);
            Assert.Null(connection.Repository.Password);
        }

        [Fact]
        public async Task RefusesAServerBelowTheMinimumVersion()
        {
            using var oldServer = new StandInServer("--version", "9.1.0");
            var repository = SecretServerHost.Repository(oldServer.Url);
            var connection = await host.Resolve<ISecretServerConnectionManager>().CreateConnection(repository);

            var error = await Assert.ThrowsAsync<SecretServerVersionException>(() => connection.ConnectToSecretServer(repository));

            Assert.Contains("9.2.0", error.Message);
        }

        [Fact]
        public async Task BrowsesTheFolderTree()
        {
            var adapter = await ConnectedAdapter(SecretServerHost.Repository(server.Url));

            var roots = (await adapter.GetChildFolders()).ToList();
            var infrastructure = roots.Single(f => f.Name == "Infrastructure");
            var children = await adapter.GetChildFolders(infrastructure);

            Assert.Equal(new[] { "Infrastructure", "Personal" }, roots.Select(f => f.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Linux Servers", "Windows Servers" }, children.Select(f => f.Name).OrderBy(n => n));
            Assert.All(children, f => Assert.Equal(infrastructure.Id, f.ParentFolderId));
            Assert.Equal("Vault/Infrastructure/Linux Servers", children.Single(f => f.Name == "Linux Servers").FullPath);
        }

        [Fact]
        public async Task SearchesSecretsByTextAndByFolderPageByPage()
        {
            var adapter = await ConnectedAdapter(SecretServerHost.Repository(server.Url));
            var windows = (await adapter.GetChildFolders((await adapter.GetChildFolders()).Single(f => f.Name == "Infrastructure"))).Single(f => f.Name == "Windows Servers");
            GetEntitiesRequest Request(int offset) => new GetEntitiesRequest
            {
                ReturnSecretsOnly = true, FilterText = "deploy", SortColumn = "Name", SortDirection = ListSortDirection.Ascending, Offset = offset, PageSize = 1
            };

            var first = await adapter.GetEntities(Request(0));
            var second = await adapter.GetEntities(Request(1));
            var inFolder = await adapter.GetEntities(new GetEntitiesRequest
            {
                ReturnSecretsOnly = true, Folder = windows, SortColumn = "Name", SortDirection = ListSortDirection.Descending, PageSize = 10
            });

            Assert.Equal(2, first.TotalCount);
            Assert.Equal("app01 deploy", Assert.Single(first.Entities).Name);
            Assert.Equal("app02 deploy", Assert.Single(second.Entities).Name);
            Assert.Equal(new[] { "web02 administrator", "web01 administrator", "sql01 service account" }, inFolder.Entities.Select(e => e.Name));
            Assert.All(inFolder.Entities, e => Assert.Equal(windows.Id, ((SecretServerSecret)e).ParentFolderId));
        }

        [Fact]
        public async Task ReadsTheFieldsAndLaunchersOfASecret()
        {
            var provider = await ConnectedProvider(SecretServerHost.Repository(server.Url));

            var data = await provider.GetRestrictedSecretData(new RestrictSecret { SecretId = "101" });

            Assert.Equal(AccessSecretError.None, data.AccessSecretError);
            Assert.Equal("web01.corp.example.test", data.Properties.Single(p => p.FieldSlugName == "machine").Value);
            var password = data.Properties.Single(p => p.FieldSlugName == "password");
            Assert.True(password.IsPassword);
            Assert.Equal("", password.Value);
            Assert.Equal("Rdp-Pa55!", password.SecureValue.GetPlainText());
            Assert.True(data.Properties.Single(p => p.FieldSlugName == "notes").IsMultyline);
            var launcher = Assert.Single(data.Launchers);
            Assert.Equal(SecretType.Rdp, launcher.Type);
        }

        [Fact]
        public async Task FavoritesASecretAndUnfavoritesIt()
        {
            var repository = SecretServerHost.Repository(server.Url);
            var adapter = await ConnectedAdapter(repository);
            var secret = (await adapter.GetEntities(new GetEntitiesRequest { ReturnSecretsOnly = true, FilterText = "Bank", SortColumn = "Name", PageSize = 10 })).Entities.Single();

            await adapter.FavoriteEntity(secret, true);
            await adapter.RefreshFavoritesCache();
            var favorites = await adapter.GetFavorites();
            await adapter.FavoriteEntity(secret, false);
            await adapter.RefreshFavoritesCache();

            Assert.Equal("Bank portal", Assert.Single(favorites).Name);
            Assert.True(secret.IsFavorite == false);
            Assert.Empty(await adapter.GetFavorites());
        }

        [Fact]
        public async Task ChecksASecretOutExtendsTheCheckOutAndChecksItIn()
        {
            var provider = await ConnectedProvider(SecretServerHost.Repository(server.Url));
            var secret = new SecretServerSecret { Id = "103", Name = "sql01 service account" };
            var before = await provider.GetSecretState("103");

            var checkedOut = await provider.CheckoutSecret(secret);
            var extension = await provider.ExtendCheckoutSecret("103", "maintenance window");
            var fields = await provider.GetRestrictedSecretData(new RestrictSecret { SecretId = "103" });
            await provider.CheckinSecret("103");
            var after = await provider.GetSecretState("103");

            Assert.Equal(AccessSecretError.SecretCheckoutPending, before.AccessSecretError);
            Assert.Equal(AccessSecretError.None, checkedOut.AccessSecretError);
            Assert.Equal(30, checkedOut.CheckOutMinutesRemaining);
            Assert.True(checkedOut.ExtendCheckOutAvailable);
            Assert.Equal(60, extension.CheckOutMinutesRemaining);
            Assert.True(fields.IsCheckedOutByMe);
            Assert.Equal("Sql-Pa77!", fields.Properties.Single(p => p.FieldSlugName == "password").SecureValue.GetPlainText());
            Assert.Equal(AccessSecretError.SecretCheckoutPending, after.AccessSecretError);
            await Assert.ThrowsAnyAsync<RequestBadException>(() => provider.GetRestrictedSecretData(new RestrictSecret { SecretId = "103" }));
        }

        [Fact]
        public async Task LaunchesAnRdpSecretDecryptsItsArgumentsAndEndsTheSession()
        {
            var session = await Launch("101", "web01 administrator");
            var rdp = Assert.IsType<RdpSecret>(session.Secret);

            Assert.Equal("web01.corp.example.test", rdp.ComputerName);
            Assert.Equal("web01.corp.example.test", session.ComputerName);
            Assert.Equal("administrator", rdp.UserName);
            Assert.Equal("CORP", rdp.Domain);
            Assert.Equal("Rdp-Pa55!", rdp.Password.GetPlainText());
            Assert.Equal("3389", rdp.Port);
            Assert.False((await SessionStatus(session)).IsTerminate);

            await host.Resolve<ISecretSessionManager>().CloseSession(session);

            Assert.True((await SessionStatus(session)).IsTerminate);
        }

        [Fact]
        public async Task LaunchesAnSshSecretDecryptsItsArgumentsAndEndsTheSession()
        {
            var session = await Launch("201", "db01 root");
            var ssh = Assert.IsType<SshSecret>(session.Secret);

            Assert.Equal("db01.corp.example.test", ssh.ComputerName);
            Assert.Equal("root", ssh.UserName);
            Assert.Equal("Ssh-Pa88!", ssh.Password.GetPlainText());
            Assert.Equal("22", ssh.Port);

            await host.Resolve<ISecretSessionManager>().CloseSession(session);

            Assert.True((await SessionStatus(session)).IsTerminate);
        }

        [Fact]
        public async Task RefusesToLaunchASecretThatIsNotCheckedOut()
        {
            var repository = SecretServerHost.Repository(server.Url);
            var provider = await ConnectedProvider(repository);
            var launcher = new SecretLauncher { Id = "1", Name = "Remote Desktop", Type = SecretType.Rdp };

            await Assert.ThrowsAnyAsync<RequestBadException>(() =>
                host.Resolve<ISecretSessionManager>().OpenSession(repository, new SecretServerSecret { Id = "103", Name = "sql01 service account" }, launcher, null, null));
        }

        private async Task<ISecretSession> Launch(string secretId, string name)
        {
            var repository = SecretServerHost.Repository(server.Url);
            var provider = await ConnectedProvider(repository);
            var launcher = (await provider.GetRestrictedSecretData(new RestrictSecret { SecretId = secretId })).Launchers.Single();
            return await host.Resolve<ISecretSessionManager>().OpenSession(repository, new SecretServerSecret { Id = secretId, Name = name }, launcher, null, null);
        }

        private async Task<Dratanor.ConnectionManager.SecretServer.Models.SoapService.SessionStatusResultV2> SessionStatus(ISecretSession session)
        {
            using var scope = host.Container.OpenScope();
            var soap = scope.Resolve<ISoapServiceClient>();
            soap.Url = new Uri(new Uri(server.Url), "webservices/launcher/4").ToString();
            return await soap.UpdateSessionStatusResult(session.SecretServerSessionId);
        }
    }
}
