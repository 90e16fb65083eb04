using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Tests.Storage;
using Xunit;
using static Dratanor.ConnectionManager.Tests.Core.HostPlatform;

namespace Dratanor.ConnectionManager.Tests.Core
{
    [Collection("Mvx.IoCProvider")]
    public class StartTests
    {
        [Fact]
        public async Task StartReachesMainViewModelWithMasterAndDetail()
        {
            using var host = await HostPlatform.StartAsync();

            var main = await host.Views.WaitFor<MainViewModel>();
            await host.Views.WaitFor<MasterViewModel>();
            await host.Views.WaitFor<RepositoriesViewModel>();
            await host.Views.WaitFor<DetailViewModel>();

            Assert.Same(main, host.Views.Shown[0]);
            Assert.False(main.IsAppInLockedMode);
            // no storage in the data folder yet: the first start asks for the application mode
            await host.Views.WaitFor<SelectApplicationModeDialogViewModel>();
        }

        [Fact]
        public async Task FirstStartCreatesEncryptedStorageThatUnlocksOnlyWithItsPassword()
        {
            // the folder the user picks in the folder dialog
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-data-").FullName;
            using (var host = await HostPlatform.StartAsync())
            {
                // first start: application mode and data location
                var mode = await host.Views.WaitFor<SelectApplicationModeDialogViewModel>();
                Assert.False(mode.HasCancelButton);
                mode.ApplicationMode = ApplicationMode.Local;
                mode.StorageMode = DataFormatType.EncryptedJson;
                mode.DataFolder = dataFolder;
                mode.NextCommand.Execute();

                // the encrypted storage with its password
                var create = await host.Views.WaitFor<CreateStorageDialogViewModel>();
                Assert.False(create.CreateStorageCommand.CanExecute());
                // a password without one of the symbols @#~$%*& is refused
                create.SetPasswordCommand.Execute(StorageHost.Password("Start-Pass1"));
                create.SetConfirmPasswordCommand.Execute(StorageHost.Password("Start-Pass1"));
                create.CreateStorageCommand.Execute();
                await Until(() => !string.IsNullOrEmpty(create.ErrorMessage));
                Assert.True(host.Views.IsOpen(create));
                Assert.Empty(Directory.GetFiles(dataFolder));

                create.SetPasswordCommand.Execute(StorageHost.Password("Start#Pass1"));
                create.SetConfirmPasswordCommand.Execute(StorageHost.Password("Start#Pass1"));
                create.CreateStorageCommand.Execute();
                (await host.Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();

                var master = await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
                Assert.Single(master.Repositories, r => r.IsLocalRepository);
                await host.Views.WaitFor<ExplorerViewModel>();
                Assert.Equal(ApplicationMode.Encrypted, host.Settings.ApplicationMode);
                Assert.Equal(dataFolder, host.Settings.AppDataFolder);
                Assert.True(File.Exists(Path.Combine(dataFolder, host.Settings.LocalStorageFileName)));
                // the auto-lock option set at start ("true", which the settings read back as "1")
                Assert.Equal("1", host.Settings.AutoReauthenticate);
            }

            // the program started locked on that folder, unlocked by the user
            using (var host = await HostPlatform.StartAsync(dataFolder, "--locked"))
            {
                var main = await host.Views.WaitFor<MainViewModel>();
                Assert.True(main.IsAppInLockedMode);
                await host.Views.WaitFor<ActiveSessionsViewModel>();
                Assert.True(main.SharedCommands.UnlockApplicationCommand.CanExecute());
                main.SharedCommands.UnlockApplicationCommand.Execute();

                var login = await host.Views.WaitFor<LoginLocalStorageDialogViewModel>();
                login.UpdateSecurePasswordCommand.Execute(StorageHost.Password("wrong"));
                login.StartCommand.Execute();
                await Until(() => !string.IsNullOrEmpty(login.ErrorMessage));
                Assert.True(host.Views.IsOpen(login));
                Assert.True(main.IsAppInLockedMode);

                login.UpdateSecurePasswordCommand.Execute(StorageHost.Password("Start#Pass1"));
                login.StartCommand.Execute();
                await Until(() => !host.Views.IsOpen(login) && !main.IsAppInLockedMode);
                var master = await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories?.Count > 0);
                Assert.Single(master.Repositories, r => r.IsLocalRepository);
                await host.Views.WaitFor<ExplorerViewModel>();
            }
        }

        [Fact]
        public async Task FirstStartWithUnencryptedStorageShowsAnEmptyTreeAndOffersEncryptedMode()
        {
            var dataFolder = Directory.CreateTempSubdirectory("cm-core-data-").FullName;
            using var host = await HostPlatform.StartAsync();
            var main = await host.Views.WaitFor<MainViewModel>();
            var mode = await host.Views.WaitFor<SelectApplicationModeDialogViewModel>();
            mode.ApplicationMode = ApplicationMode.Local;
            mode.StorageMode = DataFormatType.UnencryptedJson;
            mode.DataFolder = dataFolder;
            mode.NextCommand.Execute();

            // local connections live only in an encrypted storage: the tree loads, without a local repository
            var master = await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories != null);
            var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories != null);
            await host.Views.WaitFor<ExplorerViewModel>();
            Assert.Empty(master.Repositories);
            Assert.Empty(tree.Repositories);
            Assert.False(main.IsAppInLockedMode);
            Assert.Equal(ApplicationMode.Insecure, host.Settings.ApplicationMode);
            Assert.True(main.SharedCommands.EnableEncryptedModeCommand.CanExecute());
            var store = Path.Combine(dataFolder, host.Settings.LocalStorageFileName);
            Assert.StartsWith("CMUS", File.ReadAllText(store));

            main.SharedCommands.EnableEncryptedModeCommand.Execute();
            (await host.Views.WaitFor<EnableEncryptedModeDialogViewModel>()).OkCommand.Execute();
            var create = await host.Views.WaitFor<CreateStorageDialogViewModel>();
            create.SetPasswordCommand.Execute(StorageHost.Password("First#Pass3"));
            create.SetConfirmPasswordCommand.Execute(StorageHost.Password("First#Pass3"));
            create.CreateStorageCommand.Execute();
            (await host.Views.WaitFor<NotifyDialogViewModel>(vm => vm.Title.StartsWith("Encrypted mode is enabled"))).ConfirmCommand.Execute();
            await host.Views.WaitFor<MasterViewModel>(vm => vm.Repositories.Any(r => r.IsLocalRepository));
            await Until(() => File.ReadAllText(store).StartsWith("CMES"));
        }
    }
}
