using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Tests.Storage;
using MvvmCross;
using Xunit;
using static Dratanor.ConnectionManager.Tests.Core.HostPlatform;

namespace Dratanor.ConnectionManager.Tests.Core
{
    [Collection("Mvx.IoCProvider")]
    public class SettingsTests
    {
        [Fact]
        public async Task EncryptedModeIsDisabledAfterTheBackupOfferAndEnabledAgain()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-data-").FullName;
            var storeFile = Path.Combine(dataFolder, "ConnectionManager.dat");
            using (var host = await HostPlatform.StartAsync())
            {
                var main = await host.Views.WaitFor<MainViewModel>();
                await CreateEncryptedStorage(host, dataFolder, "Start#Pass1");
                // saves run in the background: the file is checked once written
                await Until(() => StoredFormat(storeFile) == "CMES");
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
                var restart = await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm.Title == "The application will be restarted");
                restart.ConfirmCommand.Execute();
                (await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm.Title == "The application has been restarted")).ConfirmCommand.Execute();
                await Until(() => host.Settings.ApplicationMode == ApplicationMode.Insecure);

                await Until(() => StoredFormat(storeFile) == "CMUS");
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
                (await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm.Title.StartsWith("Encrypted mode is enabled"))).ConfirmCommand.Execute();
                await Until(() => host.Settings.ApplicationMode == ApplicationMode.Encrypted);
                await Until(() => StoredFormat(storeFile) == "CMES");
                Assert.Single(repositories.GetRepositories(SecretRepositoryType.Local));
                await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories.Any(r => r.IsLocalRepository));
            }

            // reloaded: the program started locked on that folder unlocks with the new password
            using (var host = await HostPlatform.StartAsync(dataFolder, "--locked"))
            {
                var main = await host.Views.WaitFor<MainViewModel>();
                await host.Views.WaitFor<ActiveSessionsViewModel>();
                main.SharedCommands.UnlockApplicationCommand.Execute();
                var login = await host.Views.WaitFor<LoginLocalStorageDialogViewModel>();
                login.UpdateSecurePasswordCommand.Execute(StorageHost.Password("Again#Pass2"));
                login.StartCommand.Execute();
                var master = await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
                Assert.Single(master.Repositories, r => r.IsLocalRepository);
                Assert.Equal(ApplicationMode.Encrypted, host.Settings.ApplicationMode);
                await host.Views.WaitFor<ExplorerViewModel>();
            }
        }

        [Fact]
        public async Task BackupThatCannotBeWrittenShowsTheErrorAndKeepsEncryptedMode()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-data-").FullName;
            var storeFile = Path.Combine(dataFolder, "ConnectionManager.dat");
            using var host = await HostPlatform.StartAsync();
            var main = await host.Views.WaitFor<MainViewModel>();
            await CreateEncryptedStorage(host, dataFolder, "Start#Pass1");
            await Until(() => StoredFormat(storeFile) == "CMES");

            main.SharedCommands.DisableEncryptedModeCommand.Execute();
            (await host.Views.WaitFor<DisableEncryptedModeDialogViewModel>()).OkCommand.Execute();
            var backup = await host.Views.WaitFor<BackupLocalConnectionsDialogViewModel>();
            backup.BackupFile = Path.Combine(dataFolder, "no such folder", "backup.json");
            backup.NextCommand.Execute();

            var error = await host.Views.WaitFor<ErrorDialogViewModel>();
            Assert.False(error.IsUnhandledException);
            Assert.Contains("no such folder", error.Message);
            error.OkCommand.Execute();
            await Until(() => !host.Views.IsOpen(error) && main.SharedCommands.DisableEncryptedModeCommand.CanExecute());
            Assert.Equal(ApplicationMode.Encrypted, host.Settings.ApplicationMode);
            Assert.Equal("CMES", StoredFormat(storeFile));
            Assert.Single(host.Resolve<ISecretRepositoriesProvider>().GetRepositories(SecretRepositoryType.Local));
        }

        [Fact]
        public async Task GlobalSessionSettingsAndSharedLocalDrivesAreSavedAndReadBack()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-data-").FullName;
            using (var host = await HostPlatform.StartAsync())
            {
                await CreateUnencryptedStorage(host, dataFolder);
                var master = await host.Views.WaitFor<MasterViewModel>();

                master.GlobalSettingsCommand.Execute();
                var settings = await host.Views.WaitFor<GlobalSessionsSettingsDialogViewModel>();
                Assert.Equal(8, settings.SelectedFontSize);
                Assert.False(settings.SaveCommand.CanExecute());
                settings.SelectedFontSize = 12;
                settings.IsLocalClipboardEnabled = false;

                // the local drives dialog: the view hands it the machine's drives, the user shares one of them
                settings.CustomizeDrivesCommand.Execute();
                var drives = await host.Views.WaitFor<LocalDrivesDialogViewModel>();
                drives.SetDrivesCommand.Execute(new List<string> { "C:\\", "D:\\" });
                Assert.Empty(drives.SharedDrives);
                drives.CheckCommand.Execute("D:\\");
                drives.FinishCommand.Execute();
                await Until(() => settings.IsLocalDrivesEnabled == null);

                settings.SaveCommand.Execute();
                await Until(() => !host.Views.IsOpen(settings));
            }

            // read back by the program started again on that folder
            using (var host = await HostPlatform.StartAsync(dataFolder))
            {
                var master = await host.Views.WaitFor<MasterViewModel>();
                await host.Views.WaitFor<ExplorerViewModel>();
                master.GlobalSettingsCommand.Execute();
                var settings = await host.Views.WaitFor<GlobalSessionsSettingsDialogViewModel>();
                Assert.Equal(12, settings.SelectedFontSize);
                Assert.False(settings.IsLocalClipboardEnabled);
                Assert.Null(settings.IsLocalDrivesEnabled);
                settings.CustomizeDrivesCommand.Execute();
                var drives = await host.Views.WaitFor<LocalDrivesDialogViewModel>();
                drives.SetDrivesCommand.Execute(new List<string> { "C:\\", "D:\\" });
                Assert.Equal(new[] { "D:\\" }, drives.SharedDrives);
                drives.CancelCommand.Execute();

                // the appearance examples follow the tab name's form, and the view is told of them
                var changed = new List<string>();
                settings.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
                settings.DisplayServerNameBeforeSecretName = !settings.DisplayServerNameBeforeSecretName;
                await Until(() => changed.Contains(nameof(settings.ExampleTabContents)));
                Assert.Equal(settings.DisplayServerNameBeforeSecretName ? "10.10.100.10 (Win10 RDP)" : "Win10 RDP (10.10.100.10)", settings.ExampleTabContents[1]);

                // a change the user cancels is not saved
                settings.SelectedFontSize = 20;
                settings.CancelCommand.Execute();
                await Until(() => !host.Views.IsOpen(settings));
                master.GlobalSettingsCommand.Execute();
                Assert.Equal(12, (await host.Views.WaitFor<GlobalSessionsSettingsDialogViewModel>(vm => vm != settings)).SelectedFontSize);
            }
        }

        [Fact]
        public async Task AboutDialogShowsItsTextsAndUnhandledErrorShowsTheErrorDialog()
        {
            using var host = await HostPlatform.StartAsync();
            var main = await host.Views.WaitFor<MainViewModel>();
            await CreateUnencryptedStorage(host, Directory.CreateTempSubdirectory("cm-core-data-").FullName);
            var closed = false;
            main.CloseWindowInteraction.Requested += (sender, args) => closed = args.Value.IsMainWindow;

            main.AboutScreenCommand.Execute();
            var about = await host.Views.WaitFor<AboutDialogViewModel>();
            // the dialog shows its texts, not their keys
            Assert.Equal("About Dratanor Connection Manager", about.Title);
            Assert.DoesNotContain("TextBlock_", about.Copyright);
            about.ExitCommand.Execute(false);
            // the about command runs until the dialog's answer is back
            await Until(() => !host.Views.IsOpen(about) && main.AboutScreenCommand.CanExecute());
            Assert.False(closed);
            main.AboutScreenCommand.Execute();
            (await host.Views.WaitFor<AboutDialogViewModel>(vm => vm != about)).ExitCommand.Execute(true);
            await Until(() => closed);

            // 010's App hands an unhandled exception of the UI thread to the error processing manager
            Mvx.IoCProvider.GetSingleton<IErrorProcessingManager>().ProcessUnhandledException(new InvalidOperationException("The operation failed"));
            var error = await host.Views.WaitFor<ErrorDialogViewModel>();
            Assert.True(error.IsUnhandledException);
            Assert.Equal("The operation failed", error.Message);
            error.OkCommand.Execute();
            await Until(() => !host.Views.IsOpen(error));
        }

        private static async Task CreateEncryptedStorage(HostPlatform host, string dataFolder, string password)
        {
            await host.CreateEncryptedStorageAsync(dataFolder, password);
            await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
            await host.Views.WaitFor<ExplorerViewModel>();
        }

        private static async Task CreateUnencryptedStorage(HostPlatform host, string dataFolder)
        {
            var mode = await host.Views.WaitFor<SelectApplicationModeDialogViewModel>();
            mode.ApplicationMode = ApplicationMode.Local;
            mode.StorageMode = DataFormatType.UnencryptedJson;
            mode.DataFolder = dataFolder;
            mode.NextCommand.Execute();
            await Until(() => host.Settings.ApplicationMode == ApplicationMode.Insecure);
            await host.Views.WaitFor<ExplorerViewModel>();
        }

        /// <summary>The stored file's format mark (013 writes "CMES" encrypted, "CMUS" unencrypted); null while it is being written.</summary>
        private static string StoredFormat(string file)
        {
            try
            {
                var text = File.ReadAllText(file);
                return text.Length < 4 ? null : text.Substring(0, 4);
            }
            catch (IOException)
            {
                return null;
            }
        }
    }
}
