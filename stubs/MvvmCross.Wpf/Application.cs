// Stand-in for MvvmCross.Platforms.Wpf (application and setup). As in MvvmCross, the program's MvxApplication
// registers its setup type (RegisterSetup), and the setup runs when the main MvxWindow is initialized: the window
// calls ApplicationInitialized, which runs the setup (IoC, logging, navigation, Core app, presenter) and then starts
// the registered IMvxAppStart with the hint GetAppStartHint gives. The setup hands the main thread's Dispatcher to
// MvxMainThreadDispatcher, so main-thread work (messages, InvokeOnMainThread, collection changes) runs on it.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MvvmCross.Base;
using MvvmCross.Core;
using MvvmCross.IoC;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Platforms.Wpf.Views;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Wpf.Core
{
    public abstract class MvxWpfSetup : MvxSetup
    {
        private ContentControl root;

        /// <summary>Takes the main thread's dispatcher and the content control (the main window) that the presenter shows content views in.</summary>
        public virtual void PlatformInitialize(Dispatcher uiThreadDispatcher, ContentControl root)
        {
            MvxMainThreadDispatcher.UseMainThread(uiThreadDispatcher.CheckAccess, action => uiThreadDispatcher.Invoke(action));
            this.root = root;
        }

        protected abstract IMvxWpfViewPresenter CreateViewPresenter(ContentControl root);

        /// <summary>The assemblies whose views the view loader finds by the names of their view models.</summary>
        protected virtual IEnumerable<Assembly> GetViewAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeLastChance(iocProvider);

            iocProvider.RegisterSingleton<IMvxWpfViewLoader>(new MvxWpfViewLoader(GetViewAssemblies()));
            var presenter = CreateViewPresenter(root);
            iocProvider.RegisterSingleton<IMvxWpfViewPresenter>(presenter);
            iocProvider.RegisterSingleton<IMvxViewPresenter>(presenter);
        }
    }

    public abstract class MvxWpfSetup<TApplication> : MvxWpfSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider)
        {
            return new TApplication();
        }
    }
}

namespace MvvmCross.Platforms.Wpf.Views
{
    using MvvmCross.Platforms.Wpf.Core;

    public abstract class MvxApplication : Application
    {
        private Func<MvxWpfSetup> setupFactory;
        private MvxWpfSetup setup;

        protected MvxApplication()
        {
            RegisterSetup();
        }

        protected virtual void RegisterSetup()
        {
        }

        protected void RegisterSetupType<TMvxSetup>()
            where TMvxSetup : MvxWpfSetup, new()
        {
            setupFactory = () => new TMvxSetup();
        }

        /// <summary>Called by the main MvxWindow when it is initialized: runs the setup once, then the app start.</summary>
        public virtual void ApplicationInitialized()
        {
            if (MainWindow == null || setupFactory == null)
                return;

            if (setup == null)
            {
                setup = setupFactory();
                setup.PlatformInitialize(Dispatcher, MainWindow);
                setup.Initialize();
            }

            RunAppStart();
        }

        protected virtual void RunAppStart(object hint = null)
        {
            if (Mvx.IoCProvider.TryResolve<IMvxAppStart>(out var startup) && !startup.IsStarted)
                _ = startup.StartAsync(GetAppStartHint(hint));
        }

        protected virtual object GetAppStartHint(object hint = null)
        {
            return hint;
        }
    }
}
