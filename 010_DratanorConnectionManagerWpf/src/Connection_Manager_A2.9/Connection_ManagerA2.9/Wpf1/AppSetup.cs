/*
 * Configures MvvmCross for the WPF application: a DryIoc container holding the platform services
 * and every view model of this assembly, a custom view presenter, log4net logging, a singleton
 * navigation service and a localized text provider. Once the container is ready,
 * InitializeLastChance sets the global Json.NET defaults. These defaults write full type names
 * into JSON, and the nested binder limits which types those names may resolve to when reading. The
 * locale comes from the command line and falls back to the current UI culture.
 */
using System;
using System.Linq;
using System.Reflection;
using AutoUpdaterDotNET;
using DryIoc;
using Dratanor.ConnectionManager.Core;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Security;
using Dratanor.ConnectionManager.ExternalStorage;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.Resources;
using Dratanor.ConnectionManager.Wpf.Utills;
using Dratanor.ConnectionManager.Wpf.Video;
using Dratanor.ConnectionManager.WebPasswords.Common.Interfaces;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.IoC;
using MvvmCross.Plugin.JsonLocalization;
using MvvmCross.Platforms.Wpf.Core;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Windows.Controls;
using MvvmCross.Localization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using MvvmCross.Navigation;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Core.Localization;
using System.Globalization;
using System.Windows;

namespace Dratanor.ConnectionManager.Wpf
{
    public class AppSetup : MvxWpfSetup<Core.App>
    {
        /// <summary>
        /// The assembly that is scanned for view model types.
        /// </summary>
        private static readonly Assembly AppAssembly = typeof(AppSetup).Assembly;

        /// <summary>
        /// Allow-list binder: after the default binder resolves a type name, any type outside the
        /// allowed set makes deserialization fail with JsonSerializationException.
        /// </summary>
        private sealed class AppSerializationBinder : DefaultSerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = base.BindToType(assemblyName, typeName);
                if (!IsAllowed(type))
                    throw new JsonSerializationException($"Type '{typeName}' is not allowed.");
                return type;
            }

            /// <summary>
            /// An array is judged by its element type, and a generic type needs every type argument
            /// to pass before the type itself is checked. For example, List&lt;string&gt; passes
            /// because string is allowed and List sits in System.Collections.Generic, while a
            /// Dictionary whose value type comes from System.IO fails on that argument.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
                    return false;
                var name = type.Assembly.GetName().Name ?? string.Empty;
                // Allowed types are those from assemblies whose name starts with the application's
                // own prefix, string, value types in System, and types in the two listed
                // collection namespaces.
                return name.StartsWith("Dratanor.ConnectionManager", StringComparison.Ordinal)
                    || type == typeof(string)
                    || (type.Namespace == "System" && type.IsValueType)
                    || type.Namespace == "System.Collections.Generic"
                    || type.Namespace == "System.Collections.ObjectModel";
            }
        }

        protected override IMvxWpfViewPresenter CreateViewPresenter(ContentControl root)
        {
            return new AppPresenter(root);
        }

        protected override IMvxIoCProvider CreateIocProvider()
        {
            // With tracking of disposable transients, the container keeps transient instances that
            // implement IDisposable and disposes them later.
            var container = new Container(rules => rules.WithTrackingDisposableTransients());
            container.Register<IAppSettings, AppSettings>(Reuse.Singleton);
            container.Register<IAppWaitStateManager, AppWaitStateManager>(Reuse.Singleton);
            container.Register<IProcessManager, ProcessManager>(Reuse.Singleton);
            // Registered as scoped, unlike the other services here, so one instance is shared
            // within each container scope.
            container.Register<IVideoSegmentProvider, VideoSegmentProvider>(Reuse.Scoped);
            container.Register<ILaunchedProcessManager, LaunchedProcessManager>(Reuse.Transient);
            container.Register<ILaunchedProcessScreenshotProvider, LaunchedProcessScreenshotProvider>(Reuse.Singleton);
            container.Register<IWatchDogManager, WatchDogManager>(Reuse.Singleton);
            container.Register<IWinDecryptPassword, WinDecryptPassword>(Reuse.Singleton);
            container.Register<IWinRdpDecryptPassword, WinRdpDecryptPassword>(Reuse.Singleton);
            container.Register<IExternalLauncherManager, ExternalLauncherManager>(Reuse.Singleton);
            container.Register<IDragWindowManager, DragWindowManager>(Reuse.Singleton);
            container.Register<IEncryptionAlgorythm, EncryptionAlgorythm>(Reuse.Singleton);
            container.Register<ILayoutManager, LayoutManager>(Reuse.Singleton);
            container.Register<IBrowserManager, BrowserManager>(Reuse.Singleton);
            container.Register<IColumnDefinitionManager, ColumnDefinitionManager>(Reuse.Singleton);
            container.Register<IFileAccessManager, FileAccessManager>(Reuse.Transient);
            container.Register<IForegroundWindowManager, ForegroundWindowManager>(Reuse.Singleton);
            container.Register<IWebBrowserManager, WebBrowserManager>(Reuse.Singleton);
            container.Register<ILogLevelManager, LogLevelManager>(Reuse.Singleton);
            container.Register<IUserCertificateProvider, UserCertificateProvider>(Reuse.Singleton);

            container.RegisterCoreServices();

            // Every type in this assembly that is assignable to MvxViewModel is registered as an
            // IMvxViewModel implementation, so a new view model needs no entry here.
            var viewModelTypes = AppAssembly.GetTypes().Where(t => t.IsAssignableTo(typeof(MvxViewModel)));
            foreach (var vmType in viewModelTypes)
                container.Register(typeof(IMvxViewModel), vmType);

            return new DryIocMvxIocProvider(container);
        }

        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeLastChance(iocProvider);

            Mvx.IoCProvider.RegisterSingleton<IMvxResourceLoader>(new NativeResourceLoader());
            // TypeNameHandling.All embeds a type name in every object, which is why the allow-list
            // binder is set alongside it.
            JsonConvert.DefaultSettings = () => new JsonSerializerSettings()
            {
                Converters = new List<JsonConverter>() { new StringEnumConverter() },
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                TypeNameHandling = TypeNameHandling.All,
                SerializationBinder = new AppSerializationBinder()
            };

            var textProviderBuilder = new TextProviderBuilder();
            var args = new CommandLineArguments(Environment.GetCommandLineArgs());
            // A locale given on the command line takes precedence; otherwise the name of the
            // current UI culture is used.
            var locale = string.IsNullOrEmpty(args.Locale) ? CultureInfo.CurrentUICulture.Name : args.Locale;
            textProviderBuilder.LoadResources(locale);
            // Both the builder and the provider it built are registered, so consumers can resolve
            // either one.
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProviderBuilder>(textProviderBuilder);
            Mvx.IoCProvider.RegisterSingleton<IMvxTextProvider>(textProviderBuilder.TextProvider);
        }

        protected override IMvxNavigationService CreateNavigationService(IMvxIoCProvider iocProvider)
        {
            return iocProvider.ConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
        }

        protected override ILoggerProvider CreateLogProvider()
        {
            return new Log4NetLoggerProvider();
        }

        protected override ILoggerFactory CreateLogFactory()
        {
            return new Log4NetLoggerFactory();
        }
    }
}
