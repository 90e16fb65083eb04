using System.Reflection;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecureStrings;
using DryIoc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Json;
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Tests.SecretServer
{
    /// <summary>
    /// The container as the program joins the Secret Server part: its own registrations (RegisterSecretServerServices)
    /// beside the platform services the WPF program registers, which do nothing here.
    /// </summary>
    public sealed class SecretServerHost : IDisposable
    {
        public SecretServerHost()
        {
            Container = new Container(rules => rules.WithTrackingDisposableTransients());
            Container.RegisterDelegate<ILoggerFactory>(_ => NullLoggerFactory.Instance, Reuse.Singleton);
            Container.Register(typeof(ILogger<>), typeof(Logger<>), Reuse.Transient);
            Container.Register<IMvxMessenger, MvxMessengerHub>(Reuse.Singleton);
            Container.Register<IMvxJsonConverter, MvxNewtonsoftJsonConverter>(Reuse.Singleton);
            Container.RegisterDelegate(_ => Quiet.Of<IAppSettings>(), Reuse.Singleton);
            Container.RegisterDelegate(_ => Quiet.Of<IUserSettingsProvider>(("get_UserSettings", new UserSettings { RdpSettings = new RdpSecret(), SshSettings = new SshSecret() })), Reuse.Singleton);
            foreach (var platformService in new[] { typeof(ITlsValidatonManager), typeof(ISecretServerConnectAssistance), typeof(IBrowserManager),
                         typeof(IMvxNavigationService), typeof(IBrowserLoginManager), typeof(IForegroundWindowManager), typeof(ITrainingManager) })
            {
                Container.RegisterDelegate(platformService, _ => Quiet.Of(platformService), Reuse.Singleton);
            }

            new DryIocMvxIocProvider(Container);
            Container.RegisterSecretServerServices();
            // the repository copy that the connection keeps is mapped by the local storage part's profile (013)
            Container.RegisterMapping(typeof(Dratanor.ConnectionManager.LocalStorage.ServiceRegistrationExtensions).Assembly);
        }

        public IContainer Container { get; }

        public T Resolve<T>() => Container.Resolve<T>();

        public static SecretServerRepository Repository(string url, string user = "jdoe", string password = "Winter-2026!") => new SecretServerRepository
        {
            Id = Guid.NewGuid().ToString(),
            Name = "Vault",
            Url = url,
            UserName = user,
            Password = password.ToSecStr(),
            AuthType = SecretServerAuthType.Local,
            VaultType = VaultType.SecretServerOnPrem,
            StoreCredentialsInLocalStorage = true,
            LoadAllTemplates = true,
            IsLocked = false
        };

        public void Dispose()
        {
            Container.Dispose();
        }
    }

    /// <summary>A platform service of the WPF program that answers with empty values (no dialogs, no browser).</summary>
    public class Quiet : DispatchProxy
    {
        private Dictionary<string, object> answers = new Dictionary<string, object>();

        public static T Of<T>(params (string Member, object Answer)[] answers) => (T)Of(typeof(T), answers);

        public static object Of(Type type, params (string Member, object Answer)[] answers)
        {
            var proxy = typeof(DispatchProxy).GetMethod(nameof(Create), 2, Type.EmptyTypes).MakeGenericMethod(type, typeof(Quiet)).Invoke(null, null);
            ((Quiet)proxy).answers = answers.ToDictionary(a => a.Member, a => a.Answer);
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (answers.TryGetValue(method.Name, out var answer))
            {
                return answer;
            }

            var type = method.ReturnType;
            if (type == typeof(Task))
            {
                return Task.CompletedTask;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = type.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(result).Invoke(null, new[] { result.IsValueType ? Activator.CreateInstance(result) : null });
            }

            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
