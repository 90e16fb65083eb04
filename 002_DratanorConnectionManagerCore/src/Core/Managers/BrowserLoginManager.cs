/*
 * Handles sign-in through a browser. LoginExternalBrowser opens a login URL and waits until a
 * token arrives or the caller's cancel source completes. SetTokenForConnection is called
 * separately with a launcher secret: it swaps the secret for a token, queues it keyed by host and
 * wakes the waiting login. The shared queue and completion source are the only link between the
 * two. ShowEmptyExternalBrowser instead shows a connect dialog and returns its token.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Managers;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Connections;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Dratanor.ConnectionManager.Core.Managers;

internal class BrowserLoginManager : IBrowserLoginManager
{
    private readonly IBrowserManager _browserManager;
    private readonly IMvxViewModelLoader _mvxViewModelLoader;
    private readonly ISecretSessionManager _secretSessionManager;
    private readonly IMvxNavigationService _navigationService;
    /// <summary>
    /// Completed by SetTokenForConnection; LoginExternalBrowser nulls it after each wait and
    /// recreates it on the next call.
    /// </summary>
    private TaskCompletionSource<bool> _browserOpenTcs = new();
    private readonly SemaphoreSlim _browserSemaphore = new(1, 1);
    /// <summary>
    /// Each entry maps one host to one token; entries stay queued until the next login drains them.
    /// </summary>
    private ConcurrentQueue<Dictionary<string, SecretServerToken>> _tokenQueue = new();

    public BrowserLoginManager(IBrowserManager browserManager,
        ISecretSessionManager secretSessionManager,
        IMvxViewModelLoader mvxViewModelLoader, IMvxNavigationService navigationService)
    {
        _browserManager = browserManager;
        _secretSessionManager = secretSessionManager;
        _mvxViewModelLoader = mvxViewModelLoader;
        _navigationService = navigationService;
    }

    public async Task<SecretServerToken> LoginExternalBrowser(string loginUrl, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource)
    {
        SecretServerToken token = null;

        // Allows one login at a time, so concurrent calls never await or reset the same completion
        // source.
        await _browserSemaphore.WaitAsync().ConfigureAwait(false);

        try
        {
            _browserManager.OpenLoginUrl(loginUrl, true);

            _browserOpenTcs ??= new TaskCompletionSource<bool>();
            // Which task finished is not checked, so after a cancel the queue is still drained and
            // the token may stay null.
            await Task.WhenAny(_browserOpenTcs.Task, cancelTaskCompletionSource.Task);

            // The whole queue is drained: with {a.com: t1}, {b.com: t2}, {a.com: t3} and host
            // a.com, t3 is returned and the b.com entry is dropped.
            while (_tokenQueue.TryDequeue(out var dictionary))
            {
                if (dictionary != null && dictionary.TryGetValue(new Uri(loginUrl).Host, out var hostToken))
                {
                    token = hostToken;
                }
            }

            _browserOpenTcs = null;
        }
        finally
        {
            _browserSemaphore.Release();
        }

        return await Task.FromResult(token);
    }

    public async Task SetTokenForConnection(ProtocolHandlerLauncherSecret externalLauncherSecret)
    {
        var token = await _secretSessionManager.GetTokenFromConnectionManagerLauncher(externalLauncherSecret);
        var host = new Uri(externalLauncherSecret.Url).Host;
        var dictionary = new Dictionary<string, SecretServerToken>();
        dictionary[host] = token;
        _tokenQueue.Enqueue(dictionary);

        // Local copy, because LoginExternalBrowser can set the field to null at the same time.
        var browserOpenTcs = _browserOpenTcs;
        if (browserOpenTcs != null && browserOpenTcs.Task.Status != TaskStatus.RanToCompletion)
        {
            browserOpenTcs.TrySetResult(true);
        }
    }

    public async Task<PlatformToken> ShowEmptyExternalBrowser(SecretServerRepository repository, IVaultConnection connection, SecretServerSecret secret)
    {
        var request = new SecretServerDialogRequest()
        {
            Repository = repository,
            Connection = connection,
            MfaSecret = secret
        };

        var response = await _navigationService.Navigate<ConnectSecretServerDialogViewModel, SecretServerDialogRequest, SecretServerConnectDialogResponse>(request);

        // A false result makes the method throw OperationCanceledException instead of returning a
        // token.
        if (response.Result)
        {
            return response.Token;
        }

        throw new OperationCanceledException();
    }

}
