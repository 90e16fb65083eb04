/*
 * Supplies an MvvmCross WPF view presenter that maps the window and content presentation
 * attributes to show and close actions and picks one of them for views that carry no attribute.
 * Views are created through WpfViewLoader before being handed to the base show methods. Close
 * first checks whether one of the application's dialogs or secondary windows sits on top of any
 * host stack and tries CloseWindow. It falls back to CloseContentView when a navigation view is
 * shown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Dratanor.ConnectionManager.AppModules;
// using Dratanor.ConnectionManager.Mvx.Common; (no part holds it; a namespace of this name would hide MvvmCross.Mvx)
using Dratanor.ConnectionManager.Services;
using Dratanor.ConnectionManager.Wpf.Providers;
using Dratanor.ConnectionManager.Wpf.Views.AppUpdate;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Platforms.Wpf.Presenters;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using MvvmCross.Presenters;
using MvvmCross.Presenters.Attributes;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Microsoft.Extensions.Logging;

namespace Dratanor.ConnectionManager.Wpf
{
    /// <summary>
    /// MvvmCross 8 compatible ViewPresenter.
    /// </summary>
    public class AppPresenterMvvmCross8Fix : MvxWpfViewPresenter
    {
        public AppPresenterMvvmCross8Fix(ContentControl contentControl)
            : base(contentControl)
        {
        }

        /// <summary>
        /// Both attribute types create the view through WpfViewLoader and then call the base
        /// ShowWindow or ShowContentView; closing is keyed only on the view model, via CloseWindow
        /// or CloseContentView.
        /// </summary>
        public override void RegisterAttributeTypes()
        {
            AttributeTypesToActionsDictionary.Register<MvxWindowPresentationAttribute>(
                (_, attribute, request) =>
                {
                    var viewInstance = WpfViewLoader.CreateView(request);
                    return ShowWindow(viewInstance, attribute, request);
                },
                (viewModel, _) => CloseWindow(viewModel));

            AttributeTypesToActionsDictionary.Register<MvxContentPresentationAttribute>(
                (_, attribute, request) =>
                {
                    var viewInstance = WpfViewLoader.CreateView(request);
                    return ShowContentView(viewInstance, attribute, request);
                },
                (viewModel, _) => CloseContentView(viewModel));
        }

        /// <summary>
        /// Used for views with no explicit attribute: any Window subclass is shown as its own
        /// window, and everything else is shown as content in the host ContentControl.
        /// </summary>
        public override MvxBasePresentationAttribute? CreatePresentationAttribute(Type? viewModelType, Type viewType)
        {
            if (viewType.IsSubclassOf(typeof(Window)))
            {
                MvxLogHost.Default?.LogTrace("PresentationAttribute not found for {ViewTypeName}. Assuming window presentation", viewType.Name);
                return new MvxWindowPresentationAttribute { ViewModelType = viewModelType, ViewType = viewType };
            }

            MvxLogHost.Default?.LogTrace("PresentationAttribute not found for {ViewTypeName}. Assuming content presentation", viewType.Name);
            return new MvxContentPresentationAttribute { ViewType = viewType, ViewModelType = viewModelType };
        }

        /// <summary>
        /// Checks the top element of every stack in FrameworkElementsDictionary, not only the one
        /// holding viewModel, so the listed types only decide whether CloseWindow is tried; if it
        /// returns false, the content path is still attempted.
        /// </summary>
        public override async Task<bool> Close(IMvxViewModel viewModel)
        {
            var hasWindows = FrameworkElementsDictionary.Any(itemList =>
                itemList.Value.Peek() is AuthenticationWindow
                || itemList.Value.Peek() is ApproveSSUrlDialog
                || itemList.Value.Peek() is DialogRdpPasswordScreenshot
                || itemList.Value.Peek() is TlsValidationBypassDialog
                || itemList.Value.Peek() is CustomMessageBox
                || itemList.Value.Peek() is UpdateAvailableView
                || itemList.Value.Peek() is SettingsWindow
                || itemList.Value.Peek() is ShellSizeWindow
                || itemList.Value.Peek() is SaveCredentialsWindow
                || itemList.Value.Peek() is SuperMessageBoxWindow);

            if (hasWindows && await CloseWindow(viewModel))
            {
                return true;
            }

            // Content closing is tried only when some stack's top element is bound to
            // NavigationProviderViewModel; otherwise a warning is logged and false is returned.
            if (FrameworkElementsDictionary.Any(itemList => itemList.Value.Peek().DataContext is NavigationProviderViewModel) && await CloseContentView(viewModel))
            {
                return true;
            }

            MvxLogHost.Default?.LogWarning("Could not close ViewModel type {ViewModelTypeName}", viewModel.GetType().Name);
            return false;
        }
    }
}
