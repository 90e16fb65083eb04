/*
 * Code-behind for a modal, multi-step dialog that sets up a Secret Server connection. Bindings
 * push the view model's step, error flag, error text and password command into view properties,
 * whose setters update named controls. Click and key handlers write template-selection choices
 * back to the view model. At construction it resolves localization, external-launcher and settings
 * services from the MvvmCross container, then shows either a prompt to register as external
 * launcher or a warning, depending on whether that registration is already active. Once the window
 * handle exists, a config switch can force software rendering for the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.Wpf.Managers;
using Dratanor.ConnectionManager.Wpf.UserControls;
using Dratanor.ConnectionManager.Wpf.Utills;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System.Windows.Interop;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(EditSecretServerDialogView), Modal = true)]
    public partial class EditSecretServerDialogView : DialogViewBase
    {
        private SecretServerAuthType AuthType
        {
            // Casts DataContext directly, so reading this throws InvalidCastException unless the
            // DataContext is a ConnectSecretServerDialogViewModel<SecretServerDialogRequest>.
            get { return ((ConnectSecretServerDialogViewModel<SecretServerDialogRequest>)DataContext).AuthType; }
        }

        private int currentStep;
        private bool hasError = false;
        private string errorMessage;
        private readonly ILocalization localization;
        private readonly IAppSettings appSettings;
        private IExternalLauncherManager externalLauncher;

        public IMvxCommand SetPasswordCommand { get; set; }

        public bool HasErrors
        {
            get
            {
                return hasError;
            }
            set
            {
                hasError = value;
                // Hidden rather than Collapsed keeps the error border's layout space reserved, so
                // showing or clearing an error does not shift the other controls.
                bdError.Visibility = hasError ? Visibility.Visible : Visibility.Hidden;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                txbError.Text = errorMessage;
            }
        }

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

        private void AdjustWindowSizeBasedStep(int step)
        {
            var height = 400;

            switch (step)
            {
                case 0:
                    height = 400;
                    break;
                case 1:
                    height = 600;
                    break;
                case 2:
                    height = 900;
                    break;
                case 3:
                    height = 800;
                    break;
            }

            Height = height;
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = (SystemParameters.WorkArea.Width - this.ActualWidth) / 2 + SystemParameters.WorkArea.Left;
            Top = (SystemParameters.WorkArea.Height - this.ActualHeight) / 2 + SystemParameters.WorkArea.Top;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public EditSecretServerDialogView()
        {
            this.InitializeComponent();
            this.SourceInitialized += EditSecretServerDialogView_SourceInitialized;

            // Resolved here because the launcher check at the end of the constructor and the
            // SourceInitialized handler both depend on these services.
            localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            externalLauncher = Mvx.IoCProvider.GetSingleton<IExternalLauncherManager>();
            appSettings = Mvx.IoCProvider.GetSingleton<IAppSettings>();

            var set = this.CreateBindingSet<EditSecretServerDialogView, EditSecretServerDialogViewModel>();

            // Every binding runs one way from view model to view, so the setters of HasErrors and
            // ErrorMessage are what refresh bdError and txbError.
            set.Bind(this)
                .For(view => view.CurrentStep)
                .To(model => model.CurrentStep)
                .OneWay();

            set.Bind(this)
                .For(view => view.HasErrors)
                .To(model => model.HasErrors)
                .OneWay();

            set.Bind(this)
                .For(view => view.ErrorMessage)
                .To(model => model.ErrorMessage)
                .OneWay();

            set.Bind(this)
                .For(view => view.ErrorMessage)
                .To(model => model.ErrorMessage)
                .OneWay();

            set.Bind(this)
                .For(view => view.SetPasswordCommand)
                .To(model => model.SetPasswordCommand)
                .OneWay();

            set.Apply();

            // If the connection manager is not yet the active external launcher, Next stays
            // disabled and the registration prompt shows until btnSetCMasPH_Click registers it.
            // Otherwise the warning panel replaces the prompt, and Next keeps whatever state the
            // XAML gave it.
            if (!externalLauncher.IsCMActiveExternalLauncher())
            {
                NextExternalLoginButton.IsEnabled = false;

                stpSetPH.Visibility = Visibility.Visible;
                stpWarningExternalLogin.Visibility = Visibility.Hidden;
                step1Panel.IsCMActiveExternalLauncher = false;
            }
            else
            {
                stpSetPH.Visibility = Visibility.Hidden;
                stpWarningExternalLogin.Visibility = Visibility.Visible;
                step1Panel.IsCMActiveExternalLauncher = true;
            }
        }

        private void EditSecretServerDialogView_SourceInitialized(object sender, EventArgs e)
        {
            // SourceInitialized is the first point at which the window has the HWND that
            // HwndSource needs. A missing or unparsable config value leaves TryParse at false, so
            // hardware rendering stays on unless the setting reads as true.
            var isSoftwareRendering = false;
            bool.TryParse(appSettings.GetConfigValue(GeneralConfigKey.EnableNDIForSSLWindow, false), out isSoftwareRendering);

            if (isSoftwareRendering)
            {
                var hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                if (hwndSource != null)
                {
                    // SoftwareOnly applies to this window's composition target, not to the rest of
                    // the application.
                    hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                }
            }
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Each change in the box sends its content to the view model as a SecureString.
            SetPasswordCommand.Execute(PasswordBox.SecurePassword);
        }

        private void TbSSUrl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Makes the URL box effectively read-only while still allowing navigation, selection
            // and clipboard use. Navigation keys, Tab, Enter, Escape and Alt combinations pass
            // through untouched. A, C and V pass only with Ctrl held, and every other key, Delete
            // and Backspace included, is swallowed. For example, V alone is marked handled, while
            // Ctrl+V or Ctrl+Shift+V passes, because only the Control bit is tested.
            switch (e.Key)
            {
                case Key.PageUp:
                case Key.PageDown:
                case Key.End:
                case Key.Home:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.Tab:
                case Key.Enter:
                case Key.Escape:
                case Key.System:
                    return;
                case Key.A:
                case Key.C:
                case Key.V:
                    if ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.Control)
                    {
                        e.Handled = true;
                    }
                    break;
                default:
                    e.Handled = true;
                    return;
            }
        }

        /// <summary>
        /// Ctrl+A is checked on key release, so Ctrl must still be down when A comes up. It flips
        /// every template check box between checked and unchecked rather than checking them all,
        /// leaves indeterminate ones as they are, and runs SelectSecretTemplateCommand for each
        /// item whose check box is found. Items without a generated container, such as ones
        /// virtualized out of view, get neither the flip nor the command.
        /// </summary>
        private void ListBox_KeyUp(object sender, KeyEventArgs e)
        {
            // if we have Ctrl key pressed
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // if key is A
                if (e.Key == Key.A)
                {
                    // for each item in list
                    foreach (var item in templateList.Items)
                    {
                        // get item container
                        var container = templateList.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;

                        // if container is not null
                        if (container != null)
                        {
                            // find checkbox inside
                            var checkBox = WpfUtils.FindVisualChild<CheckBox>(container);

                            // if checkbox has value
                            if (checkBox != null)
                            {
                                // toggle check state
                                checkBox.IsChecked = checkBox.IsChecked == null ? null : !checkBox.IsChecked;

                                // update model
                                ((EditSecretServerDialogViewModel)this.DataContext).SelectSecretTemplateCommand.Execute(item);
                            }
                        }
                    }
                }
            }
        }

        private void Selection3StateButton_Click(object sender, RoutedEventArgs e)
        {
            var radioButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            var viewModel = this.DataContext as EditSecretServerDialogViewModel;

            if (viewModel == null)
            {
                return;
            }

            // The three states map to two values: indeterminate and unchecked both set
            // NeedToSelectLoadingItems to false, so it is true only while the button is checked.
            if (radioButton.IsChecked == null)
            {
                // Indeterminate
                viewModel.NeedToSelectLoadingItems = false;
            }
            else if (radioButton.IsChecked.Value == true)
            {
                // SELECTED
                viewModel.NeedToSelectLoadingItems = true;
            }
            else
            {
                viewModel.NeedToSelectLoadingItems = radioButton.IsChecked.Value;
            }
        }

        private void btnSetCMasPH_Click(object sender, RoutedEventArgs e)
        {
            // After registering, Next is enabled and the prompt is collapsed, which frees its
            // layout space, whereas the constructor only hides it.
            externalLauncher.SetCMActiveExternalLauncher();
            NextExternalLoginButton.IsEnabled = true;

            stpSetPH.Visibility = Visibility.Collapsed;
            stpWarningExternalLogin.Visibility = Visibility.Visible;
        }

        private void rbtnSelectAllTemplates_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as EditSecretServerDialogViewModel;
            // Both template radio handlers do nothing when the DataContext is not an
            // EditSecretServerDialogViewModel.
            if (viewModel != null)
            {
                viewModel.SelectAllTemplates = true;
            }
        }

        private void rbtnUnselectAllTemplates_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as EditSecretServerDialogViewModel;
            if (viewModel != null)
            {
                viewModel.SelectAllTemplates = false;
            }
        }

    }
}
