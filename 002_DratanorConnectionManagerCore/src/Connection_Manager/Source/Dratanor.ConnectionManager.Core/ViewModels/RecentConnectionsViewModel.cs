/*
 * Shows the user's recent secrets as a tab and opens a session for the one the user picks. Each
 * time the view appears, the list is rebuilt by mapping the provider's recent secrets into item
 * view models. A messenger subscription made in the constructor removes matching items when a
 * delete message arrives, and Close releases that subscription. Session creation runs under an app
 * wait state, and unexpected failures are shown to the user and logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AutoMapper;

using Microsoft.Extensions.Logging;

using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

using Dratanor.ConnectionManager.Common.Interfaces.RecentSecrets;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Constants;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.Messages;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecretServer.Exceptions;

namespace Dratanor.ConnectionManager.Core.ViewModels;

public class RecentConnectionsViewModel : TabViewModelWithoutRequestBase
{
    private readonly IRecentSecretProvider recentSecretProvider;
    private readonly ISessionManager sessionManager;
    private readonly IMapper mapper;
    private readonly IMvxMessenger messenger;
    private readonly IAppWaitStateManager appWaitStateManager;
    private readonly IErrorProcessingManager errorProcessingManager;
    private readonly ILogger<RecentConnectionsViewModel> log;

    /// <summary>
    /// Kept so Close can unsubscribe; the handler runs on the main thread, so it can edit the bound
    /// collection directly.
    /// </summary>
    private readonly MvxSubscriptionToken recentSecretDeletedMessageToken;


    public RecentConnectionsViewModel(
        IRecentSecretProvider recentSecretProvider,
        ISessionManager sessionManager,
        IMapper mapper,
        IMvxMessenger messenger,
        IAppWaitStateManager appWaitStateManager,
        IErrorProcessingManager errorProcessingManager,
        ILoggerFactory logProvider)
    {
        this.recentSecretProvider = recentSecretProvider;
        this.sessionManager = sessionManager;
        this.mapper = mapper;
        this.messenger = messenger;
        this.appWaitStateManager = appWaitStateManager;
        this.errorProcessingManager = errorProcessingManager;

        log = logProvider.CreateLogger<RecentConnectionsViewModel>();

        // The command parameter is untyped; CreateSessionAction ignores anything that is not a
        // RecentSecretViewModel.
        CreateSessionCommand = new MvxCommand<object>(CreateSessionAction);

        this.recentSecretDeletedMessageToken = this.messenger.SubscribeOnMainThread<RecentSecretDeletedMessage>(RecentSecretDeletedAction);
    }


    public IMvxCommand CreateSessionCommand { get; set; }

    private MvxObservableCollection<RecentSecretViewModel> secrets;
    public MvxObservableCollection<RecentSecretViewModel> Secrets
    {
        get => this.secrets;
        set
        {
            this.secrets = value;
            // Notifies on every assignment, so bindings switch to the new collection that
            // ViewAppearing creates.
            this.RaisePropertyChanged(nameof(this.Secrets));
        }
    }

    public override TabModelImage? Image => TabModelImage.RecentConnections;


    public override void ViewAppearing()
    {

        // Replaces the whole collection instead of updating items, so each appearance shows the
        // provider's current list.
        IEnumerable<RecentSecretViewModel> secretViewModels = this.mapper.Map<IEnumerable<RecentSecretViewModel>>(this.recentSecretProvider.GetRecentSecrets());
        this.Secrets = new MvxObservableCollection<RecentSecretViewModel>(secretViewModels);
    }

    public override void Close()
    {
        // Ends the delete-message subscription made in the constructor; nothing else in this class
        // releases it.
        this.messenger.Unsubscribe<RecentSecretDeletedMessage>(this.recentSecretDeletedMessageToken);
    }


    /// <summary>
    /// Because this is async void, an exception escaping here would not reach the command's caller,
    /// so the catch blocks below are the final handler.
    /// </summary>
    private async void CreateSessionAction(object obj)
    {
        if (obj is RecentSecretViewModel secret)
        {
            try
            {
                // The wait state is disposed when CreateSession finishes or throws, before any
                // catch block runs, so an error message appears after the wait state ends.
                using (Utils.AppWaitState waitState = await Utils.AppWaitState.CreateWaitState(this.appWaitStateManager))
                    await this.sessionManager.CreateSession(secret.Secret);

            }
            catch (OperationCanceledException)
            {
                // entire action was cancelled, don't do anything
            }
            catch (ConnectionCanceledByUserException)
            {
                // user cancelled connection: user was already notified
                // don't do anything
            }
            catch (ConnectionUnpublishedException)
            {
                // connection was unpublished after it was already used to open a session
                // user was already notified that connection is unavailable
                // don't do anything
            }
            catch (Exception ex)
            {
                // Any other failure is shown to the user first and logged afterwards.
                await this.errorProcessingManager.ShowErrorMessageToUser(ex.Message);
                this.log.LogError("Unhandled exception in Connect: {Ex}", ex);
            }
        }
    }

    private void RecentSecretDeletedAction(RecentSecretDeletedMessage message)
    {
        // If a delete message arrives before the first ViewAppearing, the list is still null and
        // nothing happens. An item matches only when both the repository id and the secret id are
        // equal, and only the first match is removed.
        RecentSecretViewModel secretViewModel = this.secrets?.FirstOrDefault(
            s =>
                s.Secret.SecretRepositoryId == message.RepositoryId &&
                s.Secret.Id == message.SecretId
        );

        if (secretViewModel != null)
        {
            this.secrets.Remove(secretViewModel);
        }
    }

}
