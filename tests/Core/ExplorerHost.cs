using System.Reflection;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.ViewModels;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.LocalStorage;
using Dratanor.ConnectionManager.Tests.Storage;
using DryIoc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Tests.Core
{
    /// <summary>
    /// Core's services as 010's AppSetup registers them (RegisterCoreServices over the platform services, which answer
    /// with defaults here), a new encrypted local store on a temporary folder, the connection tree and the explorer grid
    /// loaded on it. The navigation is MvvmCross's; a presenter answers each dialog the way <see cref="Dialogs"/> says.
    /// </summary>
    internal sealed class ExplorerHost : IDisposable, IMvxViewPresenter
    {
        private readonly StorageHost storageHost;

        private ExplorerHost(StorageHost storageHost)
        {
            this.storageHost = storageHost;
            var settings = storageHost.Container.Resolve<IAppSettings>();
            // the settings double answers what the storage reads; the one-time launch options read the shared data folder too
            var values = (Dictionary<string, object>)typeof(StorageHost.AppSettingsDouble)
                .GetField("values", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);
            values[nameof(IAppSettings.AppSharedDataFolder)] = storageHost.Folder;
            Container = new Container(rules => rules.WithTrackingDisposableTransients());
            Container.RegisterInstance(typeof(IAppSettings), settings);
            Container.RegisterInstance(typeof(ILoggerFactory), NullLoggerFactory.Instance);
            Container.Register(typeof(ILogger<>), typeof(NullLogger<>));
            Container.Register<IMvxMessenger, MvxMessengerHub>(Reuse.Singleton);
            Container.RegisterInstance(typeof(IMvxResourceLoader), storageHost.Container.Resolve<IMvxResourceLoader>());
            Container.RegisterInstance(typeof(IEncryptionAlgorythm), storageHost.Container.Resolve<IEncryptionAlgorythm>());
            Container.Register<IWinDecryptPassword, WinDecryptPassword>(Reuse.Singleton);
            Container.Register<IWinRdpDecryptPassword, WinRdpDecryptPassword>(Reuse.Singleton);
            Container.Register<IMvxNavigationService, MvxNavigationService>(Reuse.Singleton);
            Container.RegisterInstance(typeof(IMvxViewPresenter), this);
            Container.RegisterCoreServices();
            Container.Register<RepositoriesViewModel>(Reuse.Singleton);
            Container.Register<ExplorerViewModel>(Reuse.Singleton);
            Container.Register<RecentConnectionsViewModel>(Reuse.Singleton);
            _ = new DryIocMvxIocProvider(Container);
            var texts = new TextProviderBuilder();
            texts.LoadResources("en-US");
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(texts.TextProvider);
            foreach (var type in new[] { typeof(RepositoriesViewModel), typeof(ExplorerViewModel), typeof(RecentConnectionsViewModel) })
            {
                RegisterPlatformServices(type);
            }
        }

        public IContainer Container { get; }

        public ILocalStorage Storage => Container.Resolve<ILocalStorage>();

        public RepositoriesViewModel Tree { get; private set; }

        public ExplorerViewModel Explorer => Container.Resolve<ExplorerViewModel>();

        public RepositoryViewModel Local => Tree.Repositories.Single(r => r.IsLocalRepository);

        /// <summary>What the user does in a dialog, by its view model's type name (the rest confirm).</summary>
        public Dictionary<string, Action<dynamic>> Dialogs { get; } = new Dictionary<string, Action<dynamic>>();

        public List<string> Shown { get; } = new List<string>();

        public static async Task<ExplorerHost> StartAsync()
        {
            var host = new ExplorerHost(new StorageHost());
            await host.Container.Resolve<ILocalStorageFacade>().CreateEncrypted(host.storageHost.Folder, StorageHost.Password("pw"), "Local");
            host.Tree = host.Container.Resolve<RepositoriesViewModel>();
            await (Task)typeof(RepositoriesViewModel).GetMethod("LoadDataAsync", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Tree, null);
            return host;
        }

        public static string DataFile(string name) => Path.Combine(AppContext.BaseDirectory, "Data", "Storage", name);

        public string TempFile(string name) => Path.Combine(storageHost.Folder, name);

        public SecretFolder AddFolder(string name, string parentId = null) =>
            Storage.AddFolder(new SecretFolder { Name = name, SecretRepositoryId = Local.Id, ParentFolderId = parentId });

        public Secret AddSecret(Secret secret, SecretFolder folder)
        {
            secret.SecretRepositoryId = Local.Id;
            secret.ParentFolderId = folder?.Id;
            return Storage.AddSecret(secret);
        }

        /// <summary>Selects a tree node (the local repository or one of its folders) and waits for the grid to show its items.</summary>
        public async Task SelectAsync(string folderId = null)
        {
            await Local.LoadFolderTreeFromRepository();
            RepositoryEntityViewModel node = folderId == null ? Local : Local.GetFolderViewModel(folderId);
            var count = Math.Min(30, folderId == null ? Storage.GetSecrets().Count()
                : Storage.GetChildSecrets(Storage.GetFolder(folderId)).Count() + Storage.GetChildFolders(Storage.GetFolder(folderId)).Count());
            await Tree.SelectNode(node, false);
            await UntilAsync(() => Explorer.Folder?.Id == folderId && Explorer.Content?.Count == count);
            await Task.Delay(100);
        }

        public static async Task UntilAsync(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
        }

        Task<bool> IMvxViewPresenter.Show(MvxViewModelRequest request)
        {
            var viewModel = (request as MvxViewModelInstanceRequest)?.ViewModelInstance;
            var name = viewModel?.GetType().Name ?? request.ViewModelType.Name;
            Shown.Add(name);
            if (viewModel != null && name.EndsWith("DialogViewModel"))
            {
                Task.Run(async () =>
                {
                    await Task.Delay(20);
                    if (Dialogs.TryGetValue(name, out var answer))
                        answer(viewModel);
                    else if (viewModel.GetType().GetProperty("OkCommand") != null)
                        ((dynamic)viewModel).OkCommand.Execute();
                    else
                        ((dynamic)viewModel).ConfirmCommand.Execute();
                });
            }

            return Task.FromResult(true);
        }

        Task<bool> IMvxViewPresenter.Close(IMvxViewModel viewModel) => Task.FromResult(true);

        // Platform services of 010 that a view model's dependencies take: they answer with defaults.
        private void RegisterPlatformServices(Type viewModelType)
        {
            for (var i = 0; i < 30; i++)
            {
                try
                {
                    Container.Resolve(viewModelType);
                    return;
                }
                catch (ContainerException e) when (e.Message.Contains("Unable to select a constructor of "))
                {
                    var name = e.Message.Substring(e.Message.IndexOf("constructor of ") + 15).Split(' ')[0];
                    var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null);
                    foreach (var parameter in type.GetConstructors().SelectMany(c => c.GetParameters()).Select(p => p.ParameterType)
                                 .Where(t => t.IsInterface && !Container.IsRegistered(t)).Distinct())
                    {
                        var create = typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes).MakeGenericMethod(parameter, typeof(DefaultAnswers));
                        Container.RegisterInstance(parameter, create.Invoke(null, null));
                    }
                }
            }
        }

        // The container stays to the collector: a command still finishing in the background must not meet a disposed scope.
        public void Dispose()
        {
            storageHost.Dispose();
        }

        public class DefaultAnswers : DispatchProxy
        {
            protected override object Invoke(MethodInfo method, object[] args)
            {
                var type = method.ReturnType;
                if (type == typeof(Task))
                    return Task.CompletedTask;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
                {
                    var result = type.GetGenericArguments()[0];
                    return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result)
                        .Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
                }

                return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }
    }
}
