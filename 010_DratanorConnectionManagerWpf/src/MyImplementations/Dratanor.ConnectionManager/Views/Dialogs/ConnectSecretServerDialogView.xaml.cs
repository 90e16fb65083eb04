/*
 * Code-behind for a modal dialog that connects to a secret server and passes typed passwords to
 * the view model as SecureStrings. Once the window handle exists, it may switch the window to
 * software rendering according to a setting. When this application is not the active external
 * launcher and the vault is not the Platform type, it shows a prompt to become the launcher and
 * keeps the reload button disabled until the user accepts. It also completes a task the first time
 * the window gets a non-zero size.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(ConnectSecretServerDialogView), Modal = true)]
    public partial class ConnectSecretServerDialogView : DialogViewBase
    {
        private IExternalLauncherManager externalLauncher;
        private readonly ILocalization localization;
        private readonly IAppSettings appSettings;
        private readonly TaskCompletionSource<bool> timerLoadBrowserEnded = new TaskCompletionSource<bool>();
        private readonly TaskCompletionSource<bool> layoutUpdatedTask = new TaskCompletionSource<bool>();
        private readonly TaskCompletionSource<bool> bindingEnded = new TaskCompletionSource<bool>();
        public IMvxCommand SetPasswordCommand { get; set; }

        public ConnectSecretServerDialogView()
        {
            InitializeComponent();
            this.CreateBindingSet<ConnectSecretServerDialogView, ConnectSecretServerDialogViewModel>()
                .Bind(this).For(view => view.SetPasswordCommand).To(model => model.SetPasswordCommand).OneWay()
                .Apply();
            this.SourceInitialized += ConnectSecretServerDialogView_SourceInitialized;
            // Services are resolved here, before SourceInitialized can fire when the window is
            // shown, so that handler finds these fields set.
            this.localization = Mvx.IoCProvider.GetSingleton<ILocalization>();            
            this.externalLauncher = Mvx.IoCProvider.GetSingleton<IExternalLauncherManager>();            
            this.appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();
        }

        private void ConnectSecretServerDialogView_SourceInitialized(object sender, EventArgs e)
        {
            // A missing or unparsable value makes TryParse yield false, which keeps the default
            // hardware rendering.
            bool.TryParse(this.appSettings.GetConfigValue(GeneralConfigKey.UseSoftwareRenderMode), out var conf_useSoftwareRenderMode);
            if (conf_useSoftwareRenderMode)
            {
                // The window handle exists only from SourceInitialized on, which is why this runs
                // here and not in the constructor.
                var hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                if (hwndSource != null)
                {
                    hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            }
            if (!this.externalLauncher.IsCMActiveExternalLauncher() )
            {
                if (this.VaultType != VaultType.Platform)
                {
                    stpSetPH.Visibility = Visibility.Visible;
                    btnReloadExternal.IsEnabled = false;
                }
            }
            
        }

        private void DialogViewBase_LayoutUpdated(object sender, EventArgs e)
        {
            if (ActualHeight > 0 && ActualWidth > 0)
            {
                // Unsubscribing limits this to the first layout pass with a real size, and the
                // status check stops SetResult from being called on a task that is already
                // complete, which would throw.
                LayoutUpdated -= DialogViewBase_LayoutUpdated;
                if (this.layoutUpdatedTask.Task.Status != TaskStatus.RanToCompletion)
                {
                    this.layoutUpdatedTask.SetResult(true);
                }
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void btnSetCMasPH_Click(object sender, RoutedEventArgs e)
        {
            this.externalLauncher.SetCMActiveExternalLauncher();
            stpSetPH.Visibility = Visibility.Collapsed;
            btnReloadExternal.IsEnabled = true;
        }
    }
}
