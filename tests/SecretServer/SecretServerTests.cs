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
using Dratanor.ConnectionManager.Common.Network;
using Dratanor.ConnectionManager.Tests.Support;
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
        public async Task RefusesAServerBelowTheMinimumVersion()
        {
            using var oldServer = new StandInServer("--version", "9.1.0");
            var repository = SecretServerHost.Repository(oldServer.Url);
            var connection = await host.Resolve<ISecretServerConnectionManager>().CreateConnection(repository);

            var error = await Assert.ThrowsAsync<SecretServerVersionException>(() => connection.ConnectToSecretServer(repository));

            Assert.Contains("9.2.0", error.Message);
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
        public async Task RefusesToLaunchASecretThatIsNotCheckedOut()
        {
            var repository = SecretServerHost.Repository(server.Url);
            var provider = await ConnectedProvider(repository);
            var launcher = new SecretLauncher { Id = "1", Name = "Remote Desktop", Type = SecretType.Rdp };

            await Assert.ThrowsAnyAsync<RequestBadException>(() =>
                host.Resolve<ISecretSessionManager>().OpenSession(repository, new SecretServerSecret { Id = "103", Name = "sql01 service account" }, launcher, null, null));
        }

        [Fact]
        public async Task BypassedCertificateErrorsStillRefuseACertificateIssuedForAnotherName()
        {
            using var endpoint = new TlsEndpoint(TlsEndpoint.SelfSigned("localhost"));
            using var scope = host.Container.OpenScope();
            var soap = scope.Resolve<ISoapServiceClient>();
            soap.Url = endpoint.Url;
            soap.BypassHttpsErrors = true;
            using var rest = new CMHttpClient(new Uri(endpoint.Url), bypassHttpsErrors: true);

            // the server's self-signed certificate, whose errors the user chose to bypass
            await soap.EndSession("session-1");
            Assert.True((await rest.GetAsync("api/v1/version")).IsSuccessStatusCode);

            // a certificate issued for another name, as a man in the middle shows it
            endpoint.Certificate = TlsEndpoint.SelfSigned("other.example");
            await Assert.ThrowsAnyAsync<Exception>(() => soap.EndSession("session-1"));
            await Assert.ThrowsAsync<HttpRequestException>(() => rest.GetAsync("api/v1/version"));
        }

    }
}
