using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Tests.Storage;
using Xunit;

namespace Dratanor.ConnectionManager.Tests.Core
{
    [Collection("Mvx.IoCProvider")]
    public class SettingsTests
    {
        [Fact]
        public async Task EncryptedModeIsDisabledAfterTheBackupOfferAndEnabledAgain()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-data-").FullName;
            using var host = await HostPlatform.StartAsync();
            var main = await host.Views.WaitFor<MainViewModel>();
            await CreateEncryptedStorage(host, dataFolder, "Start#Pass1");
            var storeFile = Path.Combine(dataFolder, host.Settings.LocalStorageFileName);
            Assert.StartsWith("CMES", File.ReadAllText(storeFile));
            Assert.True(main.SharedCommands.DisableEncryptedModeCommand.CanExecute());
            Assert.False(main.SharedCommands.EnableEncryptedModeCommand.CanExecute());
            // a local connection (the tree's own steps are the tree job's)
            var repositories = host.Resolve<ISecretRepositoriesProvider>();
            var local = repositories.GetRepositories(SecretRepositoryType.Local).Single();
            var adapter = await repositories.CreateRepositoryAdapter(local.Id);
            await adapter.CreateSecret(new RdpSecret { Name = "Backed up RDP", ComputerName = "127.0.0.1", SecretRepositoryId = local.Id });

            // Disable encrypted mode: the confirmation, then the backup offer (the default file in the data folder)
            main.SharedCommands.DisableEncryptedModeCommand.Execute();
            (await host.Views.WaitFor<DisableEncryptedModeDialogViewModel>()).OkCommand.Execute();
            var backup = await host.Views.WaitFor<BackupLocalConnectionsDialogViewModel>();
            Assert.Equal(Path.Combine(dataFolder, host.Settings.BackupFileName), backup.BackupFile);
            backup.NextCommand.Execute();
            var restart = await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm.Title == "application_will_be_restarted_message");
            restart.ConfirmCommand.Execute();
            (await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm.Title == "application_has_been_restarted_message")).ConfirmCommand.Execute();
            await Until(() => host.Settings.ApplicationMode == ApplicationMode.Insecure);

            Assert.StartsWith("CMUS", File.ReadAllText(storeFile));
            Assert.True(File.Exists(backup.BackupFile));
            Assert.Contains("Backed up RDP", File.ReadAllText(backup.BackupFile));
            // the unencrypted storage holds no local connections: they are in the backup
            Assert.Empty(repositories.GetRepositories(SecretRepositoryType.Local));
            Assert.DoesNotContain("Backed up RDP", File.ReadAllText(storeFile));

            // Enable it again with a new password
            await Until(() => main.SharedCommands.EnableEncryptedModeCommand.CanExecute());
            main.SharedCommands.EnableEncryptedModeCommand.Execute();
            (await host.Views.WaitFor<EnableEncryptedModeDialogViewModel>()).OkCommand.Execute();
            var create = await host.Views.WaitFor<CreateStorageDialogViewModel>();
            Assert.False(create.CreateNew);
            create.SetPasswordCommand.Execute(StorageHost.Password("Again#Pass2"));
            create.SetConfirmPasswordCommand.Execute(StorageHost.Password("Again#Pass2"));
            create.CreateStorageCommand.Execute();
            (await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm.Title == "encrypted_mode_enabled_message")).ConfirmCommand.Execute();
            await Until(() => host.Settings.ApplicationMode == ApplicationMode.Encrypted);
            Assert.StartsWith("CMES", File.ReadAllText(storeFile));
            Assert.Single(repositories.GetRepositories(SecretRepositoryType.Local));
        }

        private static async Task CreateEncryptedStorage(HostPlatform host, string dataFolder, string password)
        {
            var mode = await host.Views.WaitFor<SelectApplicationModeDialogViewModel>();
            mode.ApplicationMode = ApplicationMode.Local;
            mode.StorageMode = DataFormatType.EncryptedJson;
            mode.DataFolder = dataFolder;
            mode.NextCommand.Execute();
            var create = await host.Views.WaitFor<CreateStorageDialogViewModel>();
            create.SetPasswordCommand.Execute(StorageHost.Password(password));
            create.SetConfirmPasswordCommand.Execute(StorageHost.Password(password));
            create.CreateStorageCommand.Execute();
            (await host.Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();
            await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
        }

        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition(), string.Join(" | ", HostPlatform.Log));
        }
    }
}
