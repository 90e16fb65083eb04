/*
 * Dialog view model for step-up MFA that exposes the URL from the request and, when closed,
 * reports success only if Token carries a non-empty access token.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

public class SecretStepUpMfaDialogViewModel : DialogViewModelBase<StepUpMfaSecretRequest, StepUpMfaSecretResponse>
{
    public SecretStepUpMfaDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IAppWaitStateManager appWaitStateManager)
        : base(navigationService, localization, appWaitStateManager)
    {
    }

    public string StepUpMfaUrl => request.StepUpUrl;

    /// <summary>
    /// If this is still null, or has no access token when the dialog closes, the result is false.
    /// </summary>
    public PlatformToken Token { get; set; } = null!;

    protected override void CloseDialogAction()
        => FinishMfaDialog();

    private async void FinishMfaDialog()
    {
        var result = new StepUpMfaSecretResponse
        {
            Result = !string.IsNullOrEmpty(Token?.AccessToken)
        };

        // The token is attached only when one is present, so a dialog closed without one returns
        // no token.
        if (Token is not null)
        {
            result.Token = Token;
        }

        await FinishDialog(result);
    }
}
