/*
 * Base for dialog view models: it takes the request in Prepare, and sets up the localized text
 * source and a close command. When the view appears it deactivates the app wait state and keeps
 * the returned scope. FinishDialog closes the dialog with a response through navigation, then
 * restores the wait state with that scope. This means ViewAppearing must run before FinishDialog
 * so the scope exists.
 */
using MvvmCross.Commands;
using MvvmCross.Localization;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Dratanor.ConnectionManager.Core.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Core.Managers;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
  public abstract class DialogViewModelBase<TRequest, TResponse> : MvxViewModel<TRequest, TResponse>, ICloseDialog
    where TResponse : class
  {
    protected TRequest request;
    protected readonly IMvxNavigationService navigationService;
    protected readonly IAppWaitStateManager appWaitStateManager;    
    protected readonly ILocalization localization;

    private IWaitStateScope waitScope;

    public DialogViewModelBase(
      IMvxNavigationService navigationService, 
      ILocalization localization,
      IAppWaitStateManager appWaitStateManager)
    {
      this.navigationService = navigationService;
      this.appWaitStateManager = appWaitStateManager;
      this.localization = localization;

      // Text is looked up by the runtime type, so each derived dialog gets its own strings.
      TextSource = localization.GetTextSource(GetType());

      // The close command only forwards to CloseDialogAction, which each dialog defines.
      CloseDialogCommand = new MvxCommand(CloseDialogAction);
      UpdateCommandsInteraction = new MvxInteraction<UpdateCommandsRequest>();
    }

    public IMvxCommand CloseDialogCommand { get; private set; }

    public MvxInteraction<UpdateCommandsRequest> UpdateCommandsInteraction { get; private set; }

    public IMvxLanguageBinder TextSource { get; private set; }

    public override void Prepare(TRequest request)
    {
      this.request = request;
    }

    /// <summary>
    /// async void: the wait scope is stored after the await, and errors are not returned to a
    /// caller.
    /// </summary>
    public override async void ViewAppearing()
    {
      waitScope=  await appWaitStateManager.DeactivateAppWaitState();
      base.ViewAppearing();
    }

    protected abstract void CloseDialogAction();

    protected virtual void UpdateCommands()
    {
      // Raising the interaction lets the view refresh its command states.
      UpdateCommandsInteraction.Raise(new UpdateCommandsRequest());
    }

    protected virtual async Task FinishDialog(TResponse response)
    {
      // The dialog is closed before the wait state is restored.
      await navigationService
        .Close(this, response)
        .ConfigureAwait(false);
      await appWaitStateManager
        .RestoreAppState(waitScope)
        .ConfigureAwait(false);
    }
  }
}
