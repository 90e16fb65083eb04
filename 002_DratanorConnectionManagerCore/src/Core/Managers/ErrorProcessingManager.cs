using MvvmCross.Navigation;
using Microsoft.Extensions.Logging;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers;

/// <summary>
/// Manages error processing for the application
/// </summary>
/// <remarks>
/// Initializes a new instance of the ErrorProcessingManager
/// </remarks>
/// <param name="navigationService">The navigation service to use for navigating to the error dialog</param>
/// <param name="loggerFactory">The logger factory to use for creating a logger</param>
internal class ErrorProcessingManager(
    IMvxNavigationService navigationService,
    ILoggerFactory loggerFactory
) : IErrorProcessingManager
{
    private readonly IMvxNavigationService _navigationService = navigationService;

    private readonly ILogger<ErrorProcessingManager> _logger =
        loggerFactory.CreateLogger<ErrorProcessingManager>();

    /// <inheritdoc />
    public async Task ProcessFatalError(string message)
    {
        // Fatal and ordinary errors open the same dialog with the same request, so the log level
        // is the only place the two are told apart.
        _logger.LogCritical("Fatal error: {message}", message);
        var r = new ErrorDialogRequest() { Message = message };
        await _navigationService.Navigate<ErrorDialogViewModel, ErrorDialogRequest>(r);
    }

    /// <inheritdoc />
    public async Task ShowErrorMessageToUser(string message)
    {
        _logger.LogError("Error: {message}", message);
        var r = new ErrorDialogRequest() { Message = message };
        await _navigationService.Navigate<ErrorDialogViewModel, ErrorDialogRequest>(r);
    }
    
    /// <inheritdoc />
    public async Task ProcessUnhandledException(Exception ex)
    {
        _logger.LogError("Unhandled exception: {exception}", ex);
        // Only the exception's message reaches the dialog; the full exception goes to the log
        // alone. The flag is set only on this path, so the dialog can tell unhandled exceptions
        // from reported errors.
        var r = new ErrorDialogRequest() { Message = ex.Message, IsUnhandledException = true };
        await _navigationService.Navigate<ErrorDialogViewModel, ErrorDialogRequest>(r);
    }
}
