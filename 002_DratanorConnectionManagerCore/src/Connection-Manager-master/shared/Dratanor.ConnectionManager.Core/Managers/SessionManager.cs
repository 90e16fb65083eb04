/*
 * Builds a session for a local secret by choosing a launcher, settling any prompt field value and
 * Active Directory site, creating the session and then auditing it. Dialogs go through the
 * navigation service while the shared semaphore is held. In bulk-open mode dialogs are skipped,
 * and a missing launcher throws instead. A changed remembered proxy site is saved back to the
 * secret's repository. A second method opens the active session view for a session id found in
 * allSessions.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.Core.Interfaces;
using Dratanor.ConnectionManager.SecretServer;
using MvvmCross.Navigation;
using ActiveSessionViewModel = Dratanor.ConnectionManager.Core.ViewModels.Navigation.ActiveSessionViewModel;
using Dratanor.ConnectionManager.Core.Language;

namespace Dratanor.ConnectionManager.Core.Managers;

public partial class SessionManager : ISessionManager
{
    /// <summary>
    /// Creates the session
    /// </summary>
    /// <param name="localSecret"></param>
    /// <param name="secret"></param>
    /// <param name="useRememberedSite"></param>
    /// <returns></returns>
    private async Task<ISecretSession> CreateSessionWithCredentals(LocalSecret localSecret, SecretServerSecret secret, bool useRememberedSite)
    {
        SecretLauncher launcher;

        // With exactly one launcher, that launcher is used whatever the local selection is.
        // Otherwise the launcher whose type matches the locally selected type is used, and the
        // result is null if the list is null or nothing matches.
        if (secret.Launchers?.Count() == 1)
        {
            launcher = secret.Launchers[0];
        }
        else
        {
            launcher = secret.Launchers?.FirstOrDefault(l => l.LauncherType == localSecret.SelectedLauncher?.LauncherType);
        }

        if (launcher == null)
        {
            // In bulk open no dialog is shown and the caller gets an InvalidOperationException.
            // Interactive callers are notified and then get an OperationCanceledException.
            if (localSecret.IsBulkOpen)
            {
                throw new InvalidOperationException("The Launcher can not be empty");
            }

            // The release sits in finally so that a failing navigation does not leave the
            // semaphore held.
            await semaphore.WaitAsync();
            try
            {
                await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                    new NotificationRequest(Localization.Launcher_Without_Available_Module, secret.Name, null, null, Localization.Notify_Dialog_Action));
            }
            finally
            {
                semaphore.Release();
            }

            throw new OperationCanceledException();
        }

        string promptFieldValue = null;
        int? siteId = null;

        if (launcher.IsPromptField)
        {
            promptFieldValue = ExecuteSpecialCommand(localSecret);

            // A multivalue prompt field with a non-empty supported list needs one of those values.
            // A mismatch outside bulk open notifies the user and cancels, while in bulk open the
            // value passes through unchecked.
            if (launcher.IsMultivaluePromptField && launcher.PromptFieldSupportedValues != null
                && launcher.PromptFieldSupportedValues.Count() > 0 && launcher.PromptFieldSupportedValues.
                FirstOrDefault(p => p.Equals(promptFieldValue)) == null && !localSecret.IsBulkOpen)
            {
                await semaphore.WaitAsync();
                try
                {
                    await _navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(
                        new NotificationRequest(Localization.Field_Prompt_Warning, secret.Name, null, null, Localization.Notify_Dialog_Action));
                }
                finally
                {
                    semaphore.Release();
                }

                throw new OperationCanceledException();
            }

            await AdZoneCheckAsync(secret, launcher);

            // With several sites, a remembered ProxySiteId is reused when the caller allows it.
            // Otherwise bulk open takes the stored ProxySiteId as the answer with RememberSite set
            // to true, and interactive use prompts the user.
            if (launcher.ADSites != null && launcher.ADSites.Count() > 1)
            {
                if (useRememberedSite && localSecret.ProxySiteId.HasValue)
                {
                    siteId = localSecret.ProxySiteId.Value;
                }
                else
                {
                    LauncherPromptFieldValueResponse launcherPromptFieldResponse;

                    if (localSecret.IsBulkOpen)
                    {
                        launcherPromptFieldResponse = new LauncherPromptFieldValueResponse
                        {
                            Value = promptFieldValue,
                            SiteId = localSecret.ProxySiteId,
                            RememberSite = true
                        };
                    }
                    else
                    {
                        launcherPromptFieldResponse = await PromptForLauncherPrompFieldValue(secret, launcher, promptFieldValue, true,
                            localSecret.ProxySiteId, Localization.AdZone_Proxy_Desc)
                        .ConfigureAwait(false);
                    }

                    int? proxySiteId = null;

                    // When RememberSite is false, proxySiteId stays null, so any stored site is
                    // cleared. For example, if 5 is stored and the user picks 7 without
                    // remembering, the stored value becomes null and is saved, but this session
                    // still uses site 7.
                    if (launcherPromptFieldResponse.RememberSite)
                    {
                        proxySiteId = launcherPromptFieldResponse.SiteId;
                    }
                    //Persist the data in the DB - when selecting the “Remember Site” via a per secret based save. 
                    if (proxySiteId != localSecret.ProxySiteId)
                    {
                        localSecret.ProxySiteId = proxySiteId;
                        await GetSecretRepository(localSecret.SecretRepositoryId).UpdateSecret(localSecret);
                    }
                    promptFieldValue = launcherPromptFieldResponse.Value;

                    siteId = launcherPromptFieldResponse.SiteId;
                    launcherPromptFieldResponse = null;
                }
            }
            else if (launcher.ADSites != null)
            {
                // A single site is used without prompting. An empty site list leaves siteId null.
                if ((launcher.ADSites.Count() == 1))
                {
                    siteId = launcher.ADSites.First().Id;
                }
            }
        }

        var session = await CreateSession(secret, launcher, promptFieldValue, siteId).ConfigureAwait(false);

        // Session connectors return here, skipping the discovered-secret retry and the audit.
        if (launcher.IsSessionConnector)
        {
            return session;
        }

        // A discovered secret with no prompt value gets a second session, created with the
        // computer name of the RDP or SSH local secret as the prompt value.
        if (PtaSecretIsDiscovered(session.Secret) && string.IsNullOrWhiteSpace(promptFieldValue))
        {
            promptFieldValue = localSecret is RdpSecret ? (localSecret as RdpSecret).ComputerName
                : (localSecret as SshSecret).ComputerName;

            session = await CreateSession(secret, launcher, promptFieldValue, siteId).ConfigureAwait(false);
        }

        AuditSessionCreation(session, localSecret, session.Secret);

        return session;
    }

    public async Task AddCurrentMainPageViewModel(string sessionId)
    {
        // An unknown session id does nothing.
        if (allSessions.TryGetValue(sessionId, out var sessionViewModel))
        {
            await _navigationService.Navigate(new ActiveSessionViewModel()
            {
                SessionId = sessionViewModel.SessionId
            });
        }
    }
}
