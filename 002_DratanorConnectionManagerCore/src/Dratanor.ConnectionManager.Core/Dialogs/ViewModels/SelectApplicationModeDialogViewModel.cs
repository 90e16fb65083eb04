/*
 * Runs a dialog where the user picks an application mode, a storage mode and a data folder, and it
 * returns them as a SelectApplicationModeResponse through FinishDialog. Setting DataFolder
 * re-checks whether Next can run, so the constructor must create NextCommand before it assigns
 * DataFolder. Next returns Result true with the chosen values. Cancel, the base close action and a
 * SigninCanceledMessage all return Result false. When no application mode is saved yet, Cancel
 * first asks the user to confirm exiting.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Extensions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
public class SelectApplicationModeDialogViewModel : DialogViewModelBase<bool, SelectApplicationModeResponse>
{
    private string dataFolder;
    private string title;

    private IAppSettings appSettings;

    private DataFormatType storageMode;
    private ApplicationMode applicationMode;

    private readonly IBrowserManager browserManager;
    /// <summary>
    /// Kept in a field because an MvvmCross messenger subscription lasts only while its token is
    /// still referenced.
    /// </summary>
    private readonly MvxSubscriptionToken signinCanceledMessageToken;

    public SelectApplicationModeDialogViewModel(
        IMvxNavigationService navigationService, 
        ILocalization localization,
        IAppWaitStateManager appWaitStateManager,
        IBrowserManager browserManager,
        IAppSettings appSettings,
        IMvxMessenger messenger) 
        : base(navigationService, localization, appWaitStateManager)
    {
        this.appSettings = appSettings;
        this.browserManager = browserManager;

        ApplicationMode = ApplicationMode.Local;

        // Cancel is offered only when the settings already hold a non-default mode; with the
        // default mode, cancelling turns into an exit confirmation instead.
        HasCancelButton = appSettings.ApplicationMode != default(ApplicationMode);

        signinCanceledMessageToken = messenger.SubscribeOnMainThread<SigninCanceledMessage>(SigninCanceledAction);
     
		// Next stays disabled while the folder is null, empty or whitespace, and the DataFolder
		// setter re-checks this on each change.
		NextCommand = new MvxCommand(NextAction, () => !string.IsNullOrWhiteSpace(dataFolder));
        CancelCommand = new MvxCommand(CancelAction);
        HelpCommand = new MvxCommand(HelpAction);

        // Must come after the commands are created, because the setter calls UpdateCommands, which
        // would dereference a null NextCommand.
        DataFolder = appSettings.AppDataFolder;

        // The localized title template receives the product name as its first format argument.
        Title = string.Format(localization.GetText("SelectApplicationModeDialogViewModel", "TextBlock_Title"), "Dratanor Connection Manager");
    }

    public bool Advanced { get; private set; }

    /// <summary>
    /// Setting true if cancel button should be visible to the user.
    /// </summary>
    public bool HasCancelButton { get; private set; }

    public IMvxCommand NextCommand { get; private set; }
    public IMvxCommand CancelCommand { get; private set; }
    public IMvxCommand HelpCommand { get; private set; }

    public override void Prepare(bool request)
    {
        base.Prepare();

        // The alternate layout is used only when the settings enable it and the caller also passes
        // true.
        Advanced = appSettings.UseAltSelectAppModeUi && request;
    }

    protected override void UpdateCommands()
    {
        base.UpdateCommands();

        NextCommand.RaiseCanExecuteChanged();
    }

    public ApplicationMode ApplicationMode
    {
        get => applicationMode;
        set
        {
            applicationMode = value;
            RaisePropertyChanged(() => ApplicationMode);
        }
    }

    public DataFormatType StorageMode
    {
        get => storageMode;

        set
        {
            storageMode = value;
            RaisePropertyChanged(() => StorageMode);
        }
    }

    public string DataFolder
    {
        get => dataFolder;
        set
        {
            dataFolder = value;
            RaisePropertyChanged(() => DataFolder);

            // Raises CanExecuteChanged so that Next enables or disables as the folder text
            // changes.
            UpdateCommands();
        }
    }

    public string Title
    {
        get => title;
        set
        {
            title = value;
            RaisePropertyChanged(() => Title);
        }
    }

    protected override void CloseDialogAction()
    {
        // Starts the close without awaiting it; the dialog finishes with Result false.
        _ = CloseAction();
    }

    private async void CancelAction()
    {
        // Without a cancel button, cancelling means exiting the application, so a refused
        // confirmation leaves the dialog open.
        if (!HasCancelButton)
        {
            var result = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new ConfirmationRequest("exit_application_message", appSettings.AppName));

            if (!result)
            {
                return;
            }
        }

        await CloseAction();
    }

    private async void SigninCanceledAction(SigninCanceledMessage obj)
    {
        // Ends the dialog with Result false whenever a SigninCanceledMessage arrives on the main
        // thread.
        await CloseAction();
    }

    private async Task CloseAction() => await FinishDialog(
        new SelectApplicationModeResponse
        {
            Result = false
        });

    /// <summary>
    /// Reads the backing fields, so the response carries the last values set through the
    /// properties.
    /// </summary>
    private async void NextAction() => await FinishDialog(
        new SelectApplicationModeResponse
        {
            Result = true,
            ApplicationMode = applicationMode,
            StorageMode = storageMode,
            DataFolder = dataFolder
        });

    private void HelpAction()
    {
        browserManager.OpenUrl(appSettings.AboutLocalVaultUrl);
    }
}
