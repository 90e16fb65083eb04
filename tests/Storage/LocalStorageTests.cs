using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.LocalStorage.Exceptions;
using Dratanor.ConnectionManager.LocalStorage.Models;
using Dratanor.ConnectionManager.SecureStrings;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Storage
{
    [Collection("Mvx.IoCProvider")]
    public class LocalStorageTests
    {
        private const string Password = "correct horse";

        private static async Task<StorageHost> CreateStoreAsync(bool autoBackup = false)
        {
            var host = new StorageHost(autoBackup: autoBackup);
            await host.Facade.CreateEncrypted(host.Folder, StorageHost.Password(Password), "Local");
            return host;
        }

        private static SecretFolder AddFolder(ILocalStorage storage, string name, SecretFolder parent = null) =>
            storage.AddFolder(new SecretFolder { Name = name, SecretRepositoryId = storage.LocalRepositoryId, ParentFolderId = parent?.Id });

        private static Secret AddRdp(ILocalStorage storage, string name, SecretFolder parent = null, string password = null) =>
            storage.AddSecret(new RdpSecret
            {
                Name = name,
                ComputerName = name + ".example",
                SecretRepositoryId = storage.LocalRepositoryId,
                ParentFolderId = parent?.Id,
                Credentials = new EmbededCredentials { UserName = "alice", Password = password?.ToSecStr() },
            });

        [Fact]
        public async Task OldCmefStore_OpensWithTheFeebleVariant_AndIsRewrittenAsCmes()
        {
            using var host = new StorageHost();
            var store = Path.Combine(host.Folder, "LocalStorage.dat");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Storage", "legacy-cmef.dat"), store);

            Assert.Equal(DataFormatType.EncryptedJson, await host.Facade.Load(host.Folder));
            await Assert.ThrowsAsync<InvalidStorageFileOrPasswordException>(() => host.Facade.LoadEncrypted(host.Folder, StorageHost.Password("wrong")));
            Assert.StartsWith("CMEF", File.ReadAllText(store));

            await host.Facade.LoadEncrypted(host.Folder, StorageHost.Password("legacy pw"));
            Assert.Equal("Legacy\\Old\\old-rdp", Assert.Single(host.Storage.GetSecrets()).FullPath);
            await StorageHost.ReopenUntilAsync(host.Folder, "legacy pw", _ => Assert.StartsWith("CMES", File.ReadAllText(store)));
        }

        [Fact]
        public async Task EditMoveCopyAndDelete_KeepPathsAndChildren()
        {
            using var host = await CreateStoreAsync();
            var storage = host.Storage;
            var a = AddFolder(storage, "A");
            var b = AddFolder(storage, "B");
            var inner = AddFolder(storage, "Inner", b);
            var secret = AddRdp(storage, "web");

            secret.Name = "web-renamed";
            Assert.Equal("Local\\web-renamed", storage.UpdateSecret(secret).FullPath);

            var moved = storage.MoveSecret(storage.GetSecret(secret.Id), a);
            Assert.Equal("Local\\A\\web-renamed", moved.FullPath);
            Assert.Single(storage.GetChildSecrets(a));
            Assert.Throws<InvalidOperationException>(() => storage.MoveSecret(moved, a));

            var copy = storage.CopySecret(moved, inner);
            Assert.NotEqual(moved.Id, copy.Id);
            Assert.Equal("Local\\B\\Inner\\web-renamed", copy.FullPath);

            Assert.Throws<InvalidOperationException>(() => storage.MoveFolder(b, inner));
            var movedB = storage.MoveFolder(b, a);
            Assert.Equal("Local\\A\\B", movedB.FullPath);
            Assert.Equal("Local\\A\\B\\Inner", storage.GetFolder(inner.Id).FullPath);
            Assert.Equal("Local\\A\\B\\Inner\\web-renamed", storage.GetSecret(copy.Id).FullPath);
            var copiedA = storage.CopyFolder(storage.GetFolder(a.Id), null);
            Assert.NotEqual(a.Id, copiedA.Id);
            Assert.Equal(4, storage.GetSecrets().Count());

            storage.DeleteFolder(storage.GetFolder(a.Id));
            Assert.Equal(2, storage.GetSecrets().Count());
            Assert.Throws<EntityNotFoundException>(() => storage.GetSecret(copy.Id));
            Assert.Throws<FolderNotExistException>(() => storage.DeleteFolder(a));

            storage.DeleteSecret(storage.GetSecrets().First());
            Assert.Single(storage.GetSecrets());
        }

        [Fact]
        public async Task Search_FiltersAndPagesFoldersBeforeSecrets()
        {
            using var host = await CreateStoreAsync();
            var storage = host.Storage;
            AddFolder(storage, "web-folder");
            AddFolder(storage, "db-folder");
            foreach (var name in new[] { "web3", "db1", "web1", "web2" })
            {
                AddRdp(storage, name);
            }

            var request = new GetEntitiesRequest { SortColumn = nameof(Secret.Name), FilterText = "WEB", PageSize = 2, Offset = 0 };
            var first = storage.GetEntities(request);
            request.Offset = 2;
            var second = storage.GetEntities(request);

            Assert.Equal(4, first.TotalCount);
            Assert.Equal(new[] { "web-folder", "web1" }, first.Entities.Select(e => e.Name));
            Assert.Equal(new[] { "web2", "web3" }, second.Entities.Select(e => e.Name));
            Assert.Throws<ArgumentException>(() => storage.GetEntities(new GetEntitiesRequest { PageSize = 2 }));
        }

        [Fact]
        public async Task Favourites_FollowUpdatesAndDeletes()
        {
            using var host = await CreateStoreAsync();
            var storage = host.Storage;
            var folder = AddFolder(storage, "Fav");
            var secret = AddRdp(storage, "fav-rdp", folder);

            folder.IsFavorite = true;
            storage.UpdateFolder(folder);
            secret.IsFavorite = true;
            storage.UpdateSecret(secret);
            Assert.Equal(new[] { "Fav", "fav-rdp" }, storage.GetFavorites().Select(e => e.Name).OrderBy(n => n));

            secret.IsFavorite = false;
            storage.UpdateSecret(secret);
            Assert.Equal("Fav", Assert.Single(storage.GetFavorites()).Name);

            storage.DeleteFolder(folder);
            Assert.Empty(storage.GetFavorites());
        }

        [Fact]
        public async Task RecentConnections_NewestFirst_UpdatedInPlace_AndLimited()
        {
            using var host = await CreateStoreAsync();
            var storage = host.Storage;
            var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            for (var i = 0; i < 16; i++)
            {
                storage.AddRecentSecret(new RecentSecret { Id = "s" + i, Name = "recent" + i, SecretRepositoryId = storage.LocalRepositoryId, ConnectedOn = start.AddMinutes(i) });
            }

            storage.AddRecentSecret(new RecentSecret { Id = "s0", Name = "recent0", SecretRepositoryId = storage.LocalRepositoryId, ConnectedOn = start.AddHours(1) });
            var recent = storage.GetRecentSecrets().ToList();

            Assert.Equal(15, recent.Count);
            Assert.Equal(new[] { "recent0", "recent15", "recent14" }, recent.Take(3).Select(r => r.Name));
            Assert.DoesNotContain(recent, r => r.Name == "recent1");
            Assert.Throws<InvalidOperationException>(() => storage.AddRecentSecret(new RecentSecret { Name = "no id", SecretRepositoryId = storage.LocalRepositoryId }));
        }

        [Fact]
        public async Task ExportAndImport_WithAndWithoutPasswords()
        {
            using var source = await CreateStoreAsync();
            var folder = AddFolder(source.Storage, "Export");
            AddRdp(source.Storage, "exported", AddFolder(source.Storage, "Sub", folder), "pw1");
            var withPasswords = Path.Combine(source.Folder, "with.json");
            var withoutPasswords = Path.Combine(source.Folder, "without.json");
            await source.ExportImport.Export(withPasswords, folder, new ExportOptions { ExportPassword = true });
            await source.ExportImport.Export(withoutPasswords, folder);

            using var target = await CreateStoreAsync();
            var imported = await target.ExportImport.Import(withPasswords);
            var again = await target.ExportImport.Import(withoutPasswords);

            Assert.Equal("Export", Assert.Single(imported.Entities).Name);
            Assert.Equal(imported.Entities[0].Id, Assert.Single(again.Entities).Id);
            var secrets = target.Storage.GetSecrets().OrderBy(s => ((EmbededCredentials)s.Credentials).Password == null).ToList();
            Assert.Equal(2, secrets.Count);
            Assert.All(secrets, s => Assert.Equal("Local\\Export\\Sub\\exported", s.FullPath));
            Assert.Equal("pw1", ((EmbededCredentials)secrets[0].Credentials).Password.GetPlainText());
            Assert.Null(((EmbededCredentials)secrets[1].Credentials).Password);
            Assert.Equal("alice", ((EmbededCredentials)secrets[1].Credentials).UserName);
        }

        [Fact]
        public async Task AutomaticBackup_CopiesTheStoreOncePerInterval()
        {
            using var host = await CreateStoreAsync(autoBackup: true);
            var store = Path.Combine(host.Folder, "LocalStorage.dat");
            var written = File.GetLastWriteTimeUtc(store);
            var backups = Path.Combine(host.Folder, "Backup");
            string[] BackupCopies() => Directory.GetFiles(backups, "LocalStorage.dat", SearchOption.AllDirectories);

            var copy = BackupCopies().First();
            var version = typeof(ILocalStorage).Assembly.GetName().Version.ToString();
            Assert.Equal(Path.Combine(backups, version), Path.GetDirectoryName(Path.GetDirectoryName(copy)));

            // the backup time is saved in the background; a reload within the interval makes no new copy
            for (var i = 0; i < 20 && File.GetLastWriteTimeUtc(store) == written; i++)
            {
                await Task.Delay(100);
            }

            var copies = BackupCopies().Length;
            await StorageHost.RetryAsync(async () =>
            {
                using var reopened = new StorageHost(host.Folder, autoBackup: true);
                await reopened.Facade.Load(host.Folder);
                await reopened.Facade.LoadEncrypted(host.Folder, StorageHost.Password(Password));
            });
            await Task.Delay(500);
            Assert.Equal(copies, BackupCopies().Length);
        }
    }
}
