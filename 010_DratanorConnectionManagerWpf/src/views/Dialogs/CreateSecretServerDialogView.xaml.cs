/*
 * Code-behind for a modal multi-step dialog that creates a Secret Server connection. The
 * constructor gets the localization, settings and external-launcher services from the MvvmCross
 * container. It binds CurrentStep and SetPasswordCommand one-way from
 * CreateSecretServerDialogViewModel. It then shows either a prompt to register the application as
 * external launcher or a warning panel, depending on the current registration. Event handlers pass
 * the password, Ctrl+A template selection and the three-state loading toggle to the view model,
 * and SourceInitialized can switch the window to software rendering based on a setting.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Resources;
using Dratanor.ConnectionManager.Core.Utils;
using MvvmCross.Commands;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Wpf.Managers;
using MvvmCross;
using System.Windows.Interop;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    using Dratanor.ConnectionManager.Common.Constants;
    using Dratanor.ConnectionManager.Common.Interfaces;
    using Dratanor.ConnectionManager.Core.Constants;
    using Dratanor.ConnectionManager.Wpf.Utills;
    using MvvmCross.Binding.BindingContext;

    [MvxWindowPresentation(Identifier = nameof(CreateSecretServerDialogView), Modal = true)]
    public partial class CreateSecretServerDialogView : DialogViewBase
    {
        #region Constructors
        /// <summary>
        /// Holds the step pushed from the view model by the one-way binding; the view only stores
        /// it.
        /// </summary>
        private int currentStep = 0;
        private readonly ILocalization localization = null;
        private readonly IAppSettings appSettings = null;
        /// <summary>
        /// Queried in the constructor and used again by btnSetCMasPH_Click to register the
        /// application.
        /// </summary>
        private IExternalLauncherManager externalLauncher = null;

        public IMvxCommand SetPasswordCommand { get; set; }
        public IMvxCommand SetTokenCommand { get; set; }
        public IMvxCommand SetIdentityTokenCommand { get; set; }

        public CreateSecretServerDialogView()
        {
            InitializeComponent();
            SourceInitialized += CreateSecretServerDialogView_SourceInitialized;
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            externalLauncher = Mvx.IoCProvider.GetSingleton<IExternalLauncherManager>();
            appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();
            var set = this.CreateBindingSet<CreateSecretServerDialogView, CreateSecretServerDialogViewModel>();

            set.Bind(this).
               For(view => view.CurrentStep).
               To(model => model.CurrentStep).
               OneWay();

            set.Bind(this).
               For(view => view.SetPasswordCommand).
               To(model => model.SetPasswordCommand).
               OneWay();

            set.Apply();
            // When the application is not the active external launcher, the external-login Next
            // button stays disabled and the registration prompt is shown, until btnSetCMasPH_Click
            // reverses this. The same flag is passed to step1Panel.
            if (!externalLauncher.IsCMActiveExternalLauncher())
            {

                NextExternalLoginButton.IsEnabled = false;
                stpSetPH.Visibility = Visibility.Visible;
                stpWarningExternalLogin.Visibility = Visibility.Collapsed;
                step1Panel.IsCMActiveExternalLauncher = false;
            }
            else
            {
                stpSetPH.Visibility = Visibility.Collapsed;
                stpWarningExternalLogin.Visibility = Visibility.Visible;
                step1Panel.IsCMActiveExternalLauncher = true;
            }
        }

        private void CreateSecretServerDialogView_SourceInitialized(object sender, EventArgs e)
        {
            bool result = false;
            // TryParse leaves result false when the setting is missing or not a boolean, so
            // hardware rendering stays the default.
            _ = bool.TryParse(appSettings.GetConfigValue(GeneralConfigKey.FixCertificateIssue, false, false), out result);

            if (result)
            {
                // The window handle exists only once SourceInitialized fires, which is why this
                // runs here and not in the constructor; SoftwareOnly changes only this window's
                // render target.
                var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                if (source != null)
                    source.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
            }
        }
        /// <summary>
        /// Requires DataContext to be a
        /// ConnectSecretServerDialogViewModel&lt;CreateSecretServerRequest&gt;; the cast throws for
        /// any other type.
        /// </summary>
        private SecretServerAuthType AuthType => ((ConnectSecretServerDialogViewModel<CreateSecretServerRequest>)DataContext).AuthType;

        public int CurrentStep
        {
            get
            {
                return currentStep;
            }
            set
            {
                currentStep = value;
            }
        }
        #endregion

        private void ListBox_KeyUp(object sender, KeyEventArgs e)
        {

            // Ctrl+A flips each template checkbox rather than checking all: for three items with
            // the first two checked, only the third ends up checked. Each flip also executes
            // SelectSecretTemplateCommand with the item so the view model's selection follows.
            // Items with no generated container, such as virtualized ones off screen, are skipped,
            // and a null IsChecked stays null.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (e.Key == Key.A)
                {
                    foreach (var item in templateList.Items)
                    {
                        var container = templateList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;

                        if (container != null)
                        {
                            var checkBox = WpfUtils.FindVisualChild<CheckBox>(container);
                            if (checkBox != null)
                            {
                                checkBox.IsChecked = !checkBox.IsChecked;
                                ((DataContext as CreateSecretServerDialogViewModel).SelectSecretTemplateCommand as ICommand).Execute(item);
                            }
                        }
                    }
                }
            }
        }

        private void Selection3StateButton_Click(object sender, RoutedEventArgs e)
        {
            var tbCheckbox = sender as System.Windows.Controls.Primitives.ToggleButton;
            var dataContext = DataContext as CreateSecretServerDialogViewModel;
            if (dataContext!=null)
            {
                // Maps the three-state toggle to a bool: indeterminate (null) and unchecked both
                // clear NeedToSelectLoadingItems, and checked sets it.
                if (!tbCheckbox.IsChecked.HasValue)
                {
                    dataContext.NeedToSelectLoadingItems = false;
                    return;
                }

                if (tbCheckbox.IsChecked.Value)
                {
                    dataContext.NeedToSelectLoadingItems = true;
                    return;
                }

                // Reached only when IsChecked is false, so this always assigns false.
                dataContext.NeedToSelectLoadingItems = tbCheckbox.IsChecked.Value;
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Passes the SecurePassword, not plain text, to the command bound from the view model.
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void btnSetCMasPH_Click(object sender, RoutedEventArgs e)
        {
            externalLauncher.SetCMActiveExternalLauncher();
            NextExternalLoginButton.IsEnabled= true;
            // Hidden rather than Collapsed keeps the prompt's layout space, so the dialog does not
            // resize when the warning appears.
            stpSetPH.Visibility = Visibility.Hidden;
            stpWarningExternalLogin.Visibility = Visibility.Visible;
        }
    }
}
