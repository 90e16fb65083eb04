using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.Tests.Storage;
using Xunit;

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

                tree.SelectNodeCommand.Execute(local.Folders.Single(f => f.Name == "Servers"));
                tree.EditFolderCommand.Execute();
                var edit = await host.Views.WaitFor<EditFolderDialogViewModel>();
                edit.Name = "Production";
                edit.ConfirmCommand.Execute();
                await Until(() => local.Folders.Any(f => f.Name == "Production"));

                tree.SelectNodeCommand.Execute(local.Folders.Single(f => f.Name == "Old"));
                tree.DeleteFolderCommand.Execute();
                (await host.Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();
                await Until(() => local.Folders.All(f => f.Name != "Old"));
            }

            using (var host = await ReopenAsync(dataFolder))
            {
                var tree = await host.Views.WaitFor<RepositoriesViewModel>(vm => vm.Repositories?.Count > 0);
                var local = tree.Repositories.Single(r => r.IsLocalRepository);
                Assert.Equal(new[] { "Production" }, local.Folders.Select(f => f.Name));
            }
        }

        /// <summary>The first start on <paramref name="dataFolder"/>: the encrypted local storage with its password.</summary>
        private static async Task<HostPlatform> FirstStartAsync(string dataFolder)
        {
            var host = await HostPlatform.StartAsync();
            var mode = await host.Views.WaitFor<SelectApplicationModeDialogViewModel>();
            mode.ApplicationMode = ApplicationMode.Local;
            mode.StorageMode = DataFormatType.EncryptedJson;
            mode.DataFolder = dataFolder;
            mode.NextCommand.Execute();
            var create = await host.Views.WaitFor<CreateStorageDialogViewModel>();
            create.SetPasswordCommand.Execute(StorageHost.Password(Password));
            create.SetConfirmPasswordCommand.Execute(StorageHost.Password(Password));
            create.CreateStorageCommand.Execute();
            (await host.Views.WaitFor<NotifyDialogViewModel>()).ConfirmCommand.Execute();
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

        private static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition(), string.Join(" | ", HostPlatform.Log));
        }
    }
}
