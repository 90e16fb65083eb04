/*
 * Code-behind for a modal settings window that lets the user choose which launcher handles the
 * protocol and can relaunch the app with elevation. When grid_ProtocolHandler becomes visible, the
 * window is disabled under an app wait state while CheckExternalLauncher reads the available and
 * active launchers on a thread-pool thread and fills cmbProtocolHandlers through dispatcher calls.
 * Selecting an entry maps it to a quoted command line in changedExternalLauncher and tells the
 * view model whether it differs from initialExternalLauncher, and Save writes it back. The
 * elevation button goes through the view model, whose CloseWindowInteraction triggers the
 * relaunch.
 */
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Wpf.Interactions;
using Dratanor.ConnectionManager.Wpf.Managers;
using MvvmCross;
using MvvmCross.Platforms.Wpf.Presenters.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Diagnostics;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Core.Interactions;

namespace Dratanor.ConnectionManager.Wpf.Views.Dialogs
{
    [MvxWindowPresentation(Identifier = nameof(GlobalSessionsSettingsDialogView), Modal = true)]
    public partial class GlobalSessionsSettingsDialogView : DialogViewBase
    {
        private readonly IErrorProcessingManager errorProcessingManager;
        private readonly IAppWaitStateManager waitStateManager;

        private IExternalLauncherManager externalLauncher;
        private string connectionManagerRegPath;
        private string ssLauncherRegPath;
        /// <summary>
        /// Held between ActivateAppWaitState and RestoreAppState in Grid_IsVisibleChanged, on both
        /// the success and error paths.
        /// </summary>
        private IWaitStateScope waitScope;
        /// <summary>
        /// The command line active when the grid was last shown; changedExternalLauncher stays null
        /// until a recognised entry is picked, and the two are compared to decide whether there is
        /// anything to save.
        /// </summary>
        private string initialExternalLauncher;
        private string changedExternalLauncher;

        /// <summary>
        /// The selection handler matches these names with Contains against the selected item's
        /// text, so they must match the entries CheckExternalLauncher puts in the list.
        /// </summary>
        private readonly string CMDisplayName = "Connection Manager";
        private readonly string LPHDisplayName = "Secret Server Launcher";
        private readonly string LPHAppName = "RDPWin.Bootstrapper";

        private readonly ModelToDialogInteraction<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, CloseWindowRequest> CloseWindowInteraction;
        private readonly DialogToModelSimpleCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel> exitCommand;
        private readonly DialogToModelCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, bool> changeSettings;

        public GlobalSessionsSettingsDialogView()
        {
            InitializeComponent();
            errorProcessingManager = Mvx.IoCProvider.GetSingleton<IErrorProcessingManager>();
            waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            externalLauncher = Mvx.IoCProvider.GetSingleton<IExternalLauncherManager>();

            // ExitApplicationAction runs when the view model raises its CloseWindowInteraction.
            CloseWindowInteraction = new ModelToDialogInteraction<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, CloseWindowRequest>(this, viewModel => viewModel.CloseWindowInteraction, ExitApplicationAction);
            exitCommand = new DialogToModelSimpleCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel>(this, viewModel => viewModel.ExitCommand);
            changeSettings = new DialogToModelCommand<GlobalSessionsSettingsDialogView, GlobalSessionsSettingsDialogViewModel, bool>(this, viewModel => viewModel.ChangePlatformSpecificSettings);
        }

        /// <summary>
        /// Each stop sits in its own try, so one failure does not skip the other. The runas verb
        /// asks Windows for elevation and only applies with UseShellExecute true. If the user
        /// declines the prompt, Process.Start throws and the exception is swallowed.
        /// </summary>
        private void ExitApplicationAction(CloseWindowRequest message)
        {
            try
            {
                Mvx.IoCProvider.GetSingleton<IProcessManager>().Stop();
            }
            catch { }

            try
            {
                Mvx.IoCProvider.GetSingleton<IWatchDogManager>().Stop(false);
            }
            catch { }

            ProcessStartInfo info = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = Environment.CurrentDirectory,
                FileName = Process.GetCurrentProcess().MainModule.FileName,
                Verb = "runas"
            };

            try
            {
                Process.Start(info);
            }
            catch{}
        }

        /// <summary>
        /// Reacts only while the combo box is enabled. An item matching neither name keeps the
        /// previous changedExternalLauncher. For example, if the protocol handler is active and the
        /// user picks LPHDisplayName, the view model receives true.
        /// </summary>
        private void CmbProtocolHandlers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combobox = sender as ComboBox;
            if (combobox != null && combobox.SelectedItem != null && cmbProtocolHandlers.IsEnabled)
            {
                if (combobox.SelectedItem.ToString().Contains(CMDisplayName))
                {
                    changedExternalLauncher = connectionManagerRegPath;
                }
                else if (combobox.SelectedItem.ToString().Contains(LPHDisplayName))
                {
                    changedExternalLauncher = ssLauncherRegPath;
                }

                changeSettings.Execute(!initialExternalLauncher.Equals(changedExternalLauncher));
            }
        }

        private void Btn_AsAdmin_Click(object sender, RoutedEventArgs e)
        {
            exitCommand.Execute();
        }

        /// <summary>
        /// Runs off the UI thread, so every control update goes through the dispatcher helpers.
        /// Only the first available external launcher is offered. With no launcher and the handler
        /// active, the list shows one selected, disabled item; otherwise it shows that item
        /// unselected. With a launcher, index 0 or 1 is chosen by which name the active command
        /// line contains, else -1.
        /// </summary>
        private void CheckExternalLauncher()
        {
            string connectionManagerFileName = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), "Dratanor.ConnectionManager.Win.ProtocolHandler.exe");
            // A quoted executable path followed by a quoted %1, so equality with the active
            // command line holds only for identical text.
            connectionManagerRegPath = $"\"{connectionManagerFileName}\" \"%1\"";
            bool showTooltip = false;

            string ssLauncher = externalLauncher.GetAvailableExternalLaunchers().FirstOrDefault();
            initialExternalLauncher = externalLauncher.GetActiveExternalLauncher();
            if (string.IsNullOrWhiteSpace(ssLauncher))
            {
                var dataSource = new List<string>
                {
                    CMDisplayName
                };

                if (initialExternalLauncher.Contains("Dratanor.ConnectionManager.Win.ProtocolHandler.exe"))
                {
                    //we should use active protocol handler values
                    SetComboBoxValuesInUI(dataSource, 0, false);
                    showTooltip = true;
                }
                else
                {
                    SetComboBoxValuesInUI(dataSource, -1);
                }
            }
            else
            {
                ssLauncherRegPath = $"\"{ssLauncher}\" \"%1\"";
                var dataSource = new List<string>
                {
                    CMDisplayName,
                    LPHDisplayName
                };

                if (initialExternalLauncher.Contains("Dratanor.ConnectionManager.Win.ProtocolHandler.exe"))
                {
                    SetComboBoxValuesInUI(dataSource, 0);
                }
                else if (initialExternalLauncher.Contains(LPHAppName))
                {
                    SetComboBoxValuesInUI(dataSource, 1);
                }
                else
                {
                    SetComboBoxValuesInUI(dataSource, -1);
                }
            }
            // Queued after SetComboBoxValuesInUI at the same priority, so this IsEnabled value
            // wins.
            SetVisibilitiesInUI(!showTooltip);
        }

        /// <summary>
        /// async void: callers don't wait. Items are set before the index so the index refers to
        /// the new list.
        /// </summary>
        private async void SetComboBoxValuesInUI(List<string> source, int selectedIndex, bool enableCombobox = true)
        {
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                cmbProtocolHandlers.ItemsSource = source;
                cmbProtocolHandlers.SelectedIndex = selectedIndex;
                cmbProtocolHandlers.IsEnabled = enableCombobox;
            }));
        }

        private async void SetVisibilitiesInUI(bool comboboxEnabled)
        {
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
            {
                cmbProtocolHandlers.IsEnabled = comboboxEnabled;
            }));
        }

        /// <summary>
        /// Reloads each time the grid becomes visible and ignores hiding.
        /// </summary>
        private async void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (grid_ProtocolHandler.IsVisible)
            {
                try
                {
                    IsEnabled = false;
                    waitScope = await waitStateManager.ActivateAppWaitState();
                    await Task.Run(() =>
                    {
                        CheckExternalLauncher();
                    });
                    await waitStateManager.RestoreAppState(waitScope);
                    IsEnabled = true;
                }
                catch (Exception ex)
                {
                    IsEnabled = true;
                    await waitStateManager.RestoreAppState(waitScope);
                    await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                }
            }
        }

        /// <summary>
        /// On failure the click is marked handled, so handlers further along the routed event don't
        /// receive it.
        /// </summary>
        private async void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (initialExternalLauncher != null && !string.IsNullOrWhiteSpace(changedExternalLauncher) && !initialExternalLauncher.Equals(changedExternalLauncher))
                {
                    externalLauncher.SetExternalLauncher(changedExternalLauncher);
                }
            }
            catch (Exception ex)
            {
                await errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Click fires after the toggle, so the first click turns off three-state and forces
        /// checked whatever the toggle produced; later clicks toggle normally.
        /// </summary>
        private void ChbDrives_Click(object sender, RoutedEventArgs e)
        {
            if (chbDrives.IsThreeState)
            {
                chbDrives.IsThreeState = false;
                chbDrives.IsChecked = true;
            }
        }
    }
}
