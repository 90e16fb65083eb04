/*
 * Shows a reconnecting dialog for a secret server repository and, once Prepare runs, polls the
 * request's connection about once a second for up to 180000 ms. The dialog ends in one of three
 * ways: the connection recovers (Result true, keep the connection); the user picks Reconnect or
 * the time runs out (Result true, create a new connection); or the user cancels (Result false).
 * Each path must switch finishDialogFlag from 0 to 1 with Interlocked.CompareExchange before
 * calling FinishDialog, so only the first one finishes. The user paths also cancel the token,
 * which stops the polling.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Connections;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public class ReconnectingSecretServerDialogViewModel : DialogViewModelBase<ReconnectingSecretServerDialogRequest, ReconnectingSecretServerDialogResponse>
    {
        private readonly ISecretServerConnectionManager secretServerConnectionManager;
        private SecretServerRepository repository;
        private IVaultConnection connection;
        /// <summary>
        /// Cancelling this token interrupts the pending Task.Delay, and the
        /// OperationCanceledException that follows ends the polling loop.
        /// </summary>
        private CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private const int networkErrorRetryTimeoutMs = 180000;
        /// <summary>
        /// Stays 0 until one completion path claims it, then stays 1, so FinishDialog runs at most
        /// once.
        /// </summary>
        private int finishDialogFlag = 0;

        public ReconnectingSecretServerDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IAppWaitStateManager appWaitStateManager,
            ISecretServerConnectionManager secretServerConnectionManager) : base(navigationService, localization, appWaitStateManager)
        {
            this.secretServerConnectionManager = secretServerConnectionManager;

            CancelCommand = new MvxCommand(CancelAction);
            ReconnectCommand = new MvxCommand(ReconnectAction);
        }

        public string Title { get; set; }

        public IMvxCommand CancelCommand { get; private set; }

        public IMvxCommand ReconnectCommand { get; private set; }

        public override void Prepare(ReconnectingSecretServerDialogRequest request)
        {
            base.Prepare(request);

            repository = request.Repository;
            connection = request.SecretServerConnection;
            Title = string.Format(TextSource.GetText("Title"), repository.Name);
            // Not awaited, so Prepare returns while the polling goes on.
            WaitForConnectionRecovery();
        }

        protected override void CloseDialogAction()
        {
            CancelAction();
        }

        private async void CancelAction()
        {
            // CompareExchange returns the old value; 1 means another path has already finished the
            // dialog, so this one does nothing.
            if (1 == Interlocked.CompareExchange(ref finishDialogFlag, 1, 0))
                return;
            cancelTokenSource.Cancel();
            await FinishDialog(new ReconnectingSecretServerDialogResponse
            {
                Result = false
            });
        }

        private async void ReconnectAction()
        {
            if (1 == Interlocked.CompareExchange(ref finishDialogFlag, 1, 0))
                return;
            cancelTokenSource.Cancel();
            await FinishDialog(new ReconnectingSecretServerDialogResponse
            {
                Result = true,
                NeedToCreateNewConnection = true
            });
        }

        private async Task WaitForConnectionRecovery()
        {
            try
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                // Elapsed time is checked before each one-second wait, so checks happen roughly
                // once a second plus however long CheckConnection takes.
                while (stopwatch.ElapsedMilliseconds <= networkErrorRetryTimeoutMs)
                {
                    await Task.Delay(1000, cancelTokenSource.Token);
                    try
                    {
                        // A false result or an exception from CheckConnection counts as not yet
                        // recovered, and the loop tries again.
                        if (await connection.CheckConnection())
                        {
                            if (1 == Interlocked.CompareExchange(ref finishDialogFlag, 1, 0))
                                return;
                            await FinishDialog(new ReconnectingSecretServerDialogResponse()
                            {
                                Result = true,
                                NeedToCreateNewConnection = false
                            });
                            return;
                        }
                    }
                    catch { }
                }
                // Time ran out without recovery, so the caller is told to build a new connection,
                // just as with Reconnect.
                if (1 == Interlocked.CompareExchange(ref finishDialogFlag, 1, 0))
                    return;
                await FinishDialog(new ReconnectingSecretServerDialogResponse()
                {
                    Result = true,
                    NeedToCreateNewConnection = true
                });
                stopwatch = null;
            }
            catch (OperationCanceledException) { }
        }
    }
}
