using System.ComponentModel;
using AutoMapper;
using DryIoc;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.SecureStrings;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Common
{
    [Collection("Mvx.IoCProvider")]
    public class SearchEntitiesExtensionsTests
    {
        private static readonly IMapper Mapper = new MapperConfiguration(cfg =>
        {
            cfg.ShouldMapMethod = m => false;
            cfg.CreateMap<RdpSecret, RdpSecret>();
            cfg.CreateMap<SshSecret, SshSecret>();
            cfg.CreateMap<SecretServerSecret, SecretServerSecret>();
        }).CreateMapper();

        public SearchEntitiesExtensionsTests()
        {
            var provider = new DryIocMvxIocProvider(new DryIoc.Container());
            provider.RegisterSingleton<IMapper>(Mapper);
        }

        private static List<SecretRepositoryEntity> Entities() => new List<SecretRepositoryEntity>
        {
            new SshSecret { Id = "3", Name = "web-01" },
            new SecretFolder { Id = "f2", Name = "Production" },
            new RdpSecret { Id = "1", Name = "Domain Controller" },
            new SecretFolder { Id = "f1", Name = "Archive" },
            new SshSecret { Id = "2", Name = "Web-02" },
        };

        [Fact]
        public void FilterMatchesNamesCaseInsensitivelyAndEmptyFilterKeepsAll()
        {
            var entities = Entities();

            Assert.Same(entities, entities.Filter(new GetEntitiesRequest()));
            Assert.Equal(new[] { "web-01", "Web-02" }, entities.Filter(new GetEntitiesRequest { FilterText = "WEB" }).Select(e => e.Name));
            Assert.Equal(new[] { "Production" }, entities.OfType<SecretFolder>().Filter(new GetEntitiesRequest { FilterText = "duc" }).Select(e => e.Name));
            Assert.Throws<ArgumentNullException>(() => ((string)null).IsMatch("x"));
        }

        [Fact]
        public void OrderPutsFoldersFirstThenSortsOnTheRequestedColumn()
        {
            var byNameDescending = Entities().Order(new GetEntitiesRequest { SortColumn = "Name", SortDirection = ListSortDirection.Descending });
            Assert.Equal(new[] { "Production", "Archive", "Web-02", "web-01", "Domain Controller" }, byNameDescending.Select(e => e.Name));

            var byId = Entities().OfType<Secret>().Order(new GetEntitiesRequest { SortColumn = "Id", SortDirection = ListSortDirection.Ascending });
            Assert.Equal(new[] { "1", "2", "3" }, byId.Select(e => e.Id));

            var unknownColumnFallsBackToName = Entities().OfType<Secret>().Order(new GetEntitiesRequest { SortColumn = "NoSuchColumn" });
            Assert.Equal(new[] { "Domain Controller", "web-01", "Web-02" }, unknownColumnFallsBackToName.Select(e => e.Name));
        }

        [Fact]
        public void SecretServerSecretsSortOnIdWhenSortedOnDependency()
        {
            var secrets = new List<Secret>
            {
                new SecretServerSecret { Id = "20", Name = "a" },
                new SecretServerSecret { Id = "10", Name = "b" },
            };

            var ordered = secrets.Order(new GetEntitiesRequest { SortColumn = "HasDependency" });

            Assert.Equal(new[] { "10", "20" }, ordered.Select(s => s.Id));
        }

        [Fact]
        public void RepositoriesFilterAndListAutoloadedOnesFirst()
        {
            var repositories = new List<SecretRepository>
            {
                new LocalRepository { Name = "Zeta" },
                new LocalRepository { Name = "Alpha" },
                new LocalRepository { Name = "Mid", IsAutoload = true },
            };

            Assert.Equal(new[] { "Mid", "Alpha", "Zeta" }, repositories.Order(new GetRepositoriesRequest()).Select(r => r.Name));
            Assert.Equal(new[] { "Alpha" }, repositories.Filter(new GetRepositoriesRequest { FilterText = "ph" }).Select(r => r.Name));
        }

        [Fact]
        public void CredentialsFromSecretServerMatchOnTheServerId()
        {
            var entity = new RdpSecret { Credentials = new SecretServerCredentials { SecretRepositoryId = "ss1" } };

            Assert.True(entity.IsCredentialsFromSecretServer("ss1"));
            Assert.False(entity.IsCredentialsFromSecretServer("ss2"));
            Assert.False(new RdpSecret { Credentials = new InheritedCredentials() }.IsCredentialsFromSecretServer("ss1"));
            Assert.False(new RdpSecret().IsCredentialsFromSecretServer("ss1"));
        }

        [Fact]
        public void CloneSecretCopiesEachSupportedTypeAndRejectsOthers()
        {
            var rdp = new RdpSecret { Id = "1", Name = "dc", Domain = "corp", Port = "3389" };

            var clone = Assert.IsType<RdpSecret>(rdp.CloneSecret(Mapper));
            Assert.NotSame(rdp, clone);
            Assert.Equal(("1", "dc", "corp", "3389"), (clone.Id, clone.Name, clone.Domain, clone.Port));
            Assert.IsType<SshSecret>(new SshSecret { Name = "s" }.CloneSecret(Mapper));
            Assert.IsType<SecretServerSecret>(new SecretServerSecret { Name = "ss" }.CloneSecret(Mapper));
            Assert.Throws<InvalidOperationException>(() => new WebSecret().CloneSecret(Mapper));
        }
    }
}
