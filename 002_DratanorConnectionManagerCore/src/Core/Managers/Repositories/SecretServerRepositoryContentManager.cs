/*
 * Opens a repository's web interface in the browser to create or edit secrets, rather than doing
 * that work in-process. CreateSecret and EditItems each build a URL from the repository's base
 * Url, pick a path suffix by vault type and pass the result to the browser manager. Both then
 * return null instead of a created or edited item. For vault types other than 1, editing goes
 * through OpenEditSecretUrl. It picks one of two edit URL forms from a flag on the shared vault
 * connection or, when that flag is unset, by probing each URL with a web request, and shows an
 * error dialog if neither probe answers OK.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Interfaces.Repository;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Dialogs.ViewModels;
using Dratanor.ConnectionManager.SecretServer;
using Dratanor.ConnectionManager.SecretServer.Connections;
using MvvmCross.Navigation;

namespace Dratanor.ConnectionManager.Core.Managers.Repositories
{
    internal class SecretServerRepositoryContentManager : RepositoryContentManagerBase, Dratanor.ConnectionManager.Core.Managers.ISecretServerRepositoryContentManager, Dratanor.ConnectionManager.Core.Managers.IRepositoryContentManager
    {
        private readonly Dratanor.ConnectionManager.Common.Interfaces.IBrowserManager browserManager;
        private readonly Dratanor.ConnectionManager.SecretServer.ISecretServerConnectionManager secretServerConnectionManager;
        private readonly Dratanor.ConnectionManager.Core.Managers.IWebRequestManager webRequestManager;
        private readonly MvvmCross.Navigation.IMvxNavigationService navigationService;
        /// <summary>
        /// The repositories provider is passed to the base class, which exposes it as
        /// secretRepositoriesProvider for the repository lookup in EditItems.
        /// </summary>
        public SecretServerRepositoryContentManager(Dratanor.ConnectionManager.Common.Interfaces.IBrowserManager browserManager, Dratanor.ConnectionManager.Common.Interfaces.Repository.ISecretRepositoriesProvider secretRepositoriesProvider, Dratanor.ConnectionManager.SecretServer.ISecretServerConnectionManager secretServerConnectionManager, Dratanor.ConnectionManager.Core.Managers.IWebRequestManager webRequestManager, MvvmCross.Navigation.IMvxNavigationService navigationService) : base(secretRepositoriesProvider)
        {
            this.browserManager = browserManager;
            this.secretServerConnectionManager = secretServerConnectionManager;
            this.webRequestManager = webRequestManager;
            this.navigationService = navigationService;
        }
        public override System.Threading.Tasks.Task<Dratanor.ConnectionManager.Common.Models.Secret> CreateSecret(Dratanor.ConnectionManager.Common.Models.SecretRepository repository, Dratanor.ConnectionManager.Common.Models.SecretFolder destinationFolder)
        {
            // A null repository or one whose Type is not 1 is rejected before the cast below, so
            // the cast relies on this check to find a matching repository type.
            if ((repository == null) || (repository.Type != (Dratanor.ConnectionManager.Common.Constants.SecretRepositoryType)1))
            {
                throw new System.ArgumentException(ObfuscatedStrings.Get(5850));
            }
            string url = string.Empty;
            Dratanor.ConnectionManager.Common.Models.SecretServerRepository secretServerRepository = repository as Dratanor.ConnectionManager.Common.Models.SecretServerRepository;
            if (secretServerRepository.VaultType == (Dratanor.ConnectionManager.Common.Models.Security.VaultType)1)
            {
                // TrimEnd removes every trailing slash, so a base ending in "/" or "//" joins the
                // appended path with only the separator the suffix itself carries.
                url = secretServerRepository.Url.TrimEnd('/');
                url += ObfuscatedStrings.Get(5871);
            }
            else
            {
                url = secretServerRepository.Url.TrimEnd('/');
                url += ObfuscatedStrings.Get(5932);
            }
            // The folder id is appended only when a destination folder is given, so without one
            // the URL names no folder.
            if (destinationFolder != null)
            {
                url = (url + ObfuscatedStrings.Get(5983)) + destinationFolder.Id;
            }
            browserManager.OpenUrl(url);
            // Creation happens in the browser, so the completed task carries a null Secret rather
            // than a new item.
            return System.Threading.Tasks.Task.FromResult<Dratanor.ConnectionManager.Common.Models.Secret>((Dratanor.ConnectionManager.Common.Models.Secret)null);
        }
        public override async System.Threading.Tasks.Task<System.Collections.Generic.List<Dratanor.ConnectionManager.Common.Models.SecretRepositoryEntity>> EditItems(System.Collections.Generic.List<Dratanor.ConnectionManager.Common.Models.SecretRepositoryEntity> items)
        {
            // Exactly one item is accepted: null, an empty list and two or more items all throw
            // the same ArgumentException, as does a single item that is not a SecretServerSecret.
            if ((items == null) || (items.Count != 1))
            {
                throw new System.ArgumentException(ObfuscatedStrings.Get(12599));
            }
            Dratanor.ConnectionManager.Common.Models.SecretServerSecret secret = items[0] as Dratanor.ConnectionManager.Common.Models.SecretServerSecret;
            if (secret == null)
            {
                throw new System.ArgumentException(ObfuscatedStrings.Get(12599));
            }
            // The repository is found by the secret's own SecretRepositoryId, not passed in by the
            // caller.
            Dratanor.ConnectionManager.Common.Models.SecretRepository repository = secretRepositoriesProvider.GetRepository(secret.SecretRepositoryId);
            Dratanor.ConnectionManager.Common.Models.SecretServerRepository repository_ = repository as Dratanor.ConnectionManager.Common.Models.SecretServerRepository;
            // The shared connection is awaited on every call, and its IsSupportNewEditSecretUrl
            // flag feeds the else branch.
            Dratanor.ConnectionManager.SecretServer.Connections.IVaultConnection vaultConnection = await secretServerConnectionManager.GetSharedConnection(repository_);
            if (repository_.VaultType == (Dratanor.ConnectionManager.Common.Models.Security.VaultType)1)
            {
                string url = repository_.Url.TrimEnd('/');
                url = string.Concat(url, ObfuscatedStrings.Get(12973), secret.Id, ObfuscatedStrings.Get(12847));
                browserManager.OpenUrl(url);
            }
            else
            {
                await OpenEditSecretUrl(repository_.Url.TrimEnd('/'), secret.Id, vaultConnection.IsSupportNewEditSecretUrl);
            }
            // Editing happens in the browser, so the caller receives null rather than updated
            // items.
            return null;
        }

        /// <summary>
        /// Both candidate URLs share the suffix from string 12847 and differ only in the path
        /// placed before the secret id.
        /// </summary>
        private async System.Threading.Tasks.Task OpenEditSecretUrl(string baseUrl, string secretId, System.Nullable<bool> supportsNewEditSecretUrl)
        {
            string legacyEditUrl = (((baseUrl + ObfuscatedStrings.Get(12818)) + secretId) + ObfuscatedStrings.Get(12847));
            string newEditUrl = ((baseUrl + ObfuscatedStrings.Get(12864)) + secretId) + ObfuscatedStrings.Get(12847);
            // If the connection already reports support, true opens the new form and false opens
            // the legacy form, with no web request made.
            if (supportsNewEditSecretUrl.HasValue)
            {
                browserManager.OpenUrl(supportsNewEditSecretUrl.Value ? newEditUrl : legacyEditUrl);
                return;
            }
            // When support is unknown, the new form is probed first and the legacy form second.
            // Only HttpStatusCode.OK counts as success, so any other status moves on to the next
            // candidate.
            if ((await webRequestManager.CreateWebRequestAsync(newEditUrl)) == HttpStatusCode.OK)
            {
                browserManager.OpenUrl(newEditUrl);
                return;
            }
            if ((await webRequestManager.CreateWebRequestAsync(legacyEditUrl)) == HttpStatusCode.OK)
            {
                browserManager.OpenUrl(legacyEditUrl);
                return;
            }
            // If both probes fail, an error dialog is shown through navigation and no URL is
            // opened. The method awaits the dialog's response before it completes.
            NotificationResponse notificationResponse = await navigationService.Navigate<NotifyDialogViewModel, NotificationRequest, NotificationResponse>(new NotificationRequest(ObfuscatedStrings.Get(12895), null, null, null, ObfuscatedStrings.Get(8659), null, null, Dratanor.ConnectionManager.Common.Constants.NotifyDialogIcon.Error)
            {
                Message = ObfuscatedStrings.Get(12932)
            });
        }
    }
}
