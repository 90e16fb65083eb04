// Stand-in for MvvmCross (core, application start): MvxApplication with RegisterCustomAppStart, MvxAppStart
// (ApplicationStartup, then NavigateToFirstViewModel) and a platform-neutral MvxSetup that creates the IoC
// provider, registers logging (ILoggerFactory, ILogger<T>, MvxLogHost.Default), the messenger, view model loader and navigation service, then
// runs the application's Initialize and InitializeLastChance. The platform layer derives its setup from MvxSetup.
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>Registers TMvxAppStart, built with its dependencies, as the IMvxAppStart of the program.</summary>
        protected void RegisterCustomAppStart<TMvxAppStart>()
            where TMvxAppStart : class, IMvxAppStart
        {
            Mvx.IoCProvider.ConstructAndRegisterSingleton<IMvxAppStart, TMvxAppStart>();
        }
    }

    public interface IMvxAppStart
    {
        bool IsStarted { get; }
        Task StartAsync(object hint = null);
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected readonly IMvxApplication Application;
        protected readonly IMvxNavigationService NavigationService;
        private int _started;

        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        public bool IsStarted => Volatile.Read(ref _started) != 0;

        /// <summary>Runs ApplicationStartup, then NavigateToFirstViewModel with the hint it returns; only the first call does.</summary>
        public async Task StartAsync(object hint = null)
        {
            if (Interlocked.Exchange(ref _started, 1) != 0)
                return;

            var applicationHint = await ApplicationStartup(hint).ConfigureAwait(false);
            await NavigateToFirstViewModel(applicationHint ?? hint).ConfigureAwait(false);
        }

        protected virtual Task<object> ApplicationStartup(object hint = null)
        {
            return Task.FromResult(hint);
        }

        protected abstract Task NavigateToFirstViewModel(object hint = null);
    }
}

namespace MvvmCross.Logging
{
    public static class MvxLogHost
    {
        /// <summary>The general logger, made by MvxSetup from the log factory it creates.</summary>
        public static ILogger Default { get; set; }
    }
}

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Creates the IoC provider (which becomes Mvx.IoCProvider), registers logging, the messenger, the view model
        /// loader and the navigation service, creates the application and runs its Initialize, then InitializeLastChance.
        /// </summary>
        public virtual void Initialize()
        {
            if (IsInitialized)
                return;

            var iocProvider = CreateIocProvider();
            iocProvider.RegisterSingleton<IMvxIoCProvider>(iocProvider);

            var logProvider = CreateLogProvider();
            if (logProvider != null)
                iocProvider.RegisterSingleton<ILoggerProvider>(logProvider);
            var logFactory = CreateLogFactory();
            if (logFactory != null)
            {
                iocProvider.RegisterSingleton<ILoggerFactory>(logFactory);
                iocProvider.RegisterType(typeof(ILogger<>), typeof(Logger<>));
                MvxLogHost.Default = logFactory.CreateLogger("Default");
            }

            iocProvider.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            iocProvider.RegisterSingleton<IMvxViewModelLoader>(new MvxDefaultViewModelLoader());
            CreateNavigationService(iocProvider);

            var application = CreateApp(iocProvider);
            iocProvider.RegisterSingleton<IMvxApplication>(application);
            application.Initialize();

            InitializeLastChance(iocProvider);
            IsInitialized = true;
        }

        protected abstract IMvxIoCProvider CreateIocProvider();

        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);

        protected virtual IMvxNavigationService CreateNavigationService(IMvxIoCProvider iocProvider)
        {
            return iocProvider.ConstructAndRegisterSingleton<IMvxNavigationService, MvxNavigationService>();
        }

        protected virtual ILoggerProvider CreateLogProvider()
        {
            return null;
        }

        protected virtual ILoggerFactory CreateLogFactory()
        {
            return null;
        }

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }
    }

    public abstract class MvxSetup<TApplication> : MvxSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider)
        {
            return new TApplication();
        }
    }
}
