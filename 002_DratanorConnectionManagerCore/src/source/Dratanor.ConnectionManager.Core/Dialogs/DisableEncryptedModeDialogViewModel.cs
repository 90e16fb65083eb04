/*
 * Shows the dialog that asks whether to disable encrypted mode, and returns a yes/no answer. Ok
 * returns true, and Cancel and the window's close return false. Default returns whatever
 * IsRequestedByUser holds, and Help opens the about page from app settings. Each answer goes
 * through FinishDialog, which closes the dialog and restores the app wait state.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  public class DisableEncryptedModeDialogViewModel : DialogViewModelBase<DisableEncryptedModeRequest, BoolDialogResponse>
  {
    private bool isRequestedByUser;
    private readonly IAppSettings appSettings;
    private readonly IBrowserManager browserManager;

    public DisableEncryptedModeDialogViewModel(
      IMvxNavigationService navigationService,
      ILocalization localization,
      IAppWaitStateManager appWaitStateManager,
      IBrowserManager browserManager,
      IAppSettings appSettings)
      : base(navigationService, localization, appWaitStateManager)
    {
      this.browserManager = browserManager;
      this.appSettings = appSettings;
      OkCommand = new MvxCommand(OkAction);
      CancelCommand = new MvxCommand(CancelAction);
      DefaultCommand = new MvxCommand(DefaultAction);
      HelpCommand = new MvxCommand(HelpAction);
    }

    public IMvxCommand OkCommand { get; private set; }

    public IMvxCommand CancelCommand { get; private set; }

    public IMvxCommand DefaultCommand { get; private set; }

    public IMvxCommand HelpCommand { get; private set; }

    /// <summary>
    /// Copied from the request in Prepare and exposed for binding, so the view can show whether the
    /// user asked for this.
    /// </summary>
    public bool IsRequestedByUser
    {
      get => isRequestedByUser;
      set
      {
        isRequestedByUser = value;
        RaisePropertyChanged("IsRequestedByUser");
      }
    }

    public override void Prepare(DisableEncryptedModeRequest request)
    {
      base.Prepare();

      IsRequestedByUser = request.IsRequestedByUser;
    }

    /// <summary>
    /// Closing the window counts as Cancel, so it returns false.
    /// </summary>
    protected override void CloseDialogAction()
    {
      CancelAction();
    }

    /// <summary>
    /// Example: a request with IsRequestedByUser true makes Default answer true; otherwise it
    /// answers false.
    /// </summary>
    private async void DefaultAction()
    {
      await FinishDialog(new BoolDialogResponse(IsRequestedByUser));
    }

    /// <summary>
    /// async void command handlers: exceptions from FinishDialog are not returned to a caller.
    /// </summary>
    private async void CancelAction()
    {
      await FinishDialog(new BoolDialogResponse(false));
    }

    private async void OkAction()
    {
      await FinishDialog(new BoolDialogResponse(true));      
    }

    private void HelpAction()
    {
      // Only opens the page; the dialog stays open.
      browserManager.OpenUrl(appSettings.AboutLocalVaultUrl);
    }
  }
}
