/*
 * Provides the shared credentials editing for dialogs that change several repository entries at
 * once. Prepare finds the credentials the target items would inherit from their parent folder and
 * exposes them as display text. A subclass then calls SetCredentials with one representative
 * credential and the per-item list, which builds BulkValue editors for the type, user name,
 * password and secret fields. Commands let the user pick a secret or set a password.
 * CredentialsHasChanges reports whether anything worth applying was edited, Save pushes edited
 * values into the working credential objects, and GetCredentials decides for each item whether to
 * update its own credentials or return a shared object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecureStrings;
using System.Security;
using CredentialType = Dratanor.ConnectionManager.Common.Models.Security.CredentialsType;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public abstract class BulkItemsDialogViewModel<TRequest, TResponse> : DialogWithValidationViewModelBase<TRequest, TResponse>
            where TRequest : RepositoryEntityRequest
            where TResponse : class
    {
        protected readonly IAppSettings appSettings;
        private readonly ILocalRepositoryContentManager localSecretManager;
        /// <summary>
        /// Single instance that GetCredentials returns for every item switched to inherited
        /// credentials, so those items all share one object.
        /// </summary>
        private InheritedCredentials inheritedCredentials = new InheritedCredentials();
        /// <summary>
        /// Shared target for a newly chosen secret. SelectSecretAction sets its URL, Save fills its
        /// id, name, repository and template, and GetCredentials returns it for each item whose
        /// secret differs.
        /// </summary>
        private SecretServerCredentials secretServerCredentials = new SecretServerCredentials();

        public BulkItemsDialogViewModel(IMvxNavigationService navigationService, ILocalization localization, IValidation validation, IAppWaitStateManager appWaitStateManager, ILocalRepositoryContentManager localSecretManager, IAppSettings appSettings) : base(navigationService, localization, validation, appWaitStateManager)
        {
            this.appSettings = appSettings;
            this.localSecretManager = localSecretManager;
            SelectSecretCommand = new MvxCommand<bool>(SelectSecretAction);
            SetPasswordCommand = new MvxCommand<SecureString>(SetPasswordAction);
        }

        public BulkValue<SecretServerCredentials, string> SecretRepositoryId { get; private set; }

        public BulkValue<Credentials, CredentialType?> CredentialType { get; private set; }

        public BulkValue<SecretServerCredentials, string> SecretName { get; private set; }

        public BulkValue<SecretServerCredentials, string> SecretId { get; private set; }

        public BulkValue<EmbededCredentials, string> UserName { get; private set; }
        public BulkValue<EmbededCredentials, SecStr> Password { get; private set; }

        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }
        public IMvxCommand SelectSecretCommand { get; private set; }
        public SecretViewModel SelectedSecret { get; private set; }
        public string ParentFolderCredentialsHeader { get; set; }
        public string ParentFolderCredentialsValue { get; set; }
        public string ParentFolderCredentialsPath { get; set; }
        public string SecretRepositoryIdValue { get; set; }
        public bool DisableStoreCredentials { get; set; }
        private EmbededCredentials embeddedCredentials;

        private bool editCredentials;

        public bool EditCredentials
        {
            get => editCredentials;
            set
            {
                editCredentials = value;
                RaisePropertyChanged(nameof(EditCredentials));
                // SelectedCredentialsType is raised too, so bindings that depend on both the edit
                // flag and the chosen type re-evaluate together.
                RaisePropertyChanged(nameof(SelectedCredentialsType));
            }
        }

        public IList<EnumContainer<CredentialType>> ConnectionCredentials { get; set; }

        private EnumContainer<CredentialType> selectedCredentialsType;
        public EnumContainer<CredentialType> SelectedCredentialsType
        {
            get => selectedCredentialsType;
            set
            {
                selectedCredentialsType = value;
                // Writes the picked enum back into the bulk editor. A null container clears the
                // value rather than throwing.
                CredentialType.Value = selectedCredentialsType?.Field;
                RaisePropertyChanged(nameof(SelectedCredentialsType));
                RaisePropertyChanged(nameof(CredentialType));
            }
        }

        public override async void Prepare(TRequest request)
        {
            base.Prepare(request);
            // When saving credentials for local secrets is not allowed, the dialog must not offer
            // to store them.
            DisableStoreCredentials = !appSettings.IsSavingCredentialsForLocalSecretsAllowed;
            SecretFolder parent = null;
            Credentials creds = null;
            if (request.ParentFolder != null)
            {
                // A parent with no credentials, or with inherited ones, does not define its own,
                // so the lookup walks further up to find the folder the credentials actually come
                // from.
                if (request.ParentFolder.Credentials == null || request.ParentFolder.Credentials.CredentialsType == CredentialsType.Inherited)
                {
                    SecretFolder inheritedFrom = null;
                    try
                    {
                        inheritedFrom = await localSecretManager.GetParentCredentialsInheritedFrom(request.ParentFolder);
                    }
                    catch (Exception)
                    {
                        // treat as no inherited credentials
                    }

                    // Credentials are shown only if an ancestor really defines them. Otherwise
                    // creds stays null and the fallback text below is used.
                    if (inheritedFrom?.Credentials != null)
                    {
                        creds = inheritedFrom.Credentials;
                        parent = inheritedFrom;
                    }
                }
                else
                {
                    creds = request.ParentFolder.Credentials;
                    parent = request.ParentFolder;
                }
            }
            // parent is always set whenever creds is set, so FullPath is safe to read here.
            // Without credentials, the text reflects whether the selected items sit under
            // different parent folders.
            ParentFolderCredentialsPath = creds != null ? parent.FullPath : TextSource.GetText(request.DifferentParentFolders ? "TextBlock_MultipleValues" : "TextBlock_NoCredentials");
            if (creds is EmbededCredentials embedded)
            {
                // An embedded credential with a blank user name still counts as set, but is
                // labelled as empty.
                ParentFolderCredentialsHeader = TextSource.GetText(string.IsNullOrWhiteSpace(embedded.UserName) ? "TextBlock_EmptyCredentials" : "TextBlock_Credential");
                ParentFolderCredentialsValue = embedded.UserName;
            }
            else if (creds is SecretServerCredentials secret)
            {
                ParentFolderCredentialsHeader = TextSource.GetText("TextBlock_Secret");
                // Kept so that SetCredentials can preset the repository for a secret editor from
                // the parent's secret.
                SecretRepositoryIdValue = secret.SecretRepositoryId;
                ParentFolderCredentialsValue = secret.SecretName;
            }
            RaisePropertyChanged(nameof(ParentFolderCredentialsPath));
            RaisePropertyChanged(nameof(ParentFolderCredentialsHeader));
            RaisePropertyChanged(nameof(ParentFolderCredentialsValue));
            RaisePropertyChanged(nameof(SecretRepositoryIdValue));
        }

        protected void SetCredentials(Credentials one, List<Credentials> many)
        {

            // Falls back to a new embedded object when the representative credential is another
            // type or null, so the type, user name and password editors always have a target.
            embeddedCredentials = one as EmbededCredentials ?? new EmbededCredentials();
            var secretCredentials = one as SecretServerCredentials ?? secretServerCredentials;
            // The credential type editor is bound to the embedded object whatever type `one` has.
            // Its value therefore comes from the per-item list and that object, not from a
            // secret-server instance.
            CredentialType = new BulkValue<Credentials, CredentialType?>(this, embeddedCredentials, many, nameof(Credentials.CredentialsType), true, false, true, false, default(CredentialsType));

            // The `as` cast gives null for each item of another type, so these lists stay the same
            // length and in the same order as `many`.
            List<EmbededCredentials> embedded = many.Select(item => item as EmbededCredentials).ToList();
            List<SecretServerCredentials> secret = many.Select(item => item as SecretServerCredentials).ToList();

            UserName = new BulkValue<EmbededCredentials, string>(this, embeddedCredentials, embedded, nameof(EmbededCredentials.UserName), true, false);
            Password = new BulkValue<EmbededCredentials, SecStr>(this, embeddedCredentials, embedded, nameof(EmbededCredentials.Password), true, false, secure: true);
            SecretName = new BulkValue<SecretServerCredentials, string>(this, secretCredentials, secret, nameof(SecretServerCredentials.SecretName), true, false);
            SecretId = new BulkValue<SecretServerCredentials, string>(this, secretCredentials, secret, nameof(SecretServerCredentials.SecretId), true, false);
            SecretRepositoryId = new BulkValue<SecretServerCredentials, string>(this, secretCredentials, secret, nameof(SecretServerCredentials.SecretRepositoryId), true, false);
            // Presets the repository with the value Prepare captured from a secret-server parent.
            // If the parent had no such credentials, this is null.
            SecretRepositoryId.Value = SecretRepositoryIdValue;

            //get all possible enum values
            var possibleConnectionCredentials = Enum.GetValues(typeof(CredentialType)).Cast<CredentialType?>()
                .ToList();
            ConnectionCredentials = new List<EnumContainer<CredentialType>>();
            possibleConnectionCredentials.ForEach(i => ConnectionCredentials.Add(new EnumContainer<CredentialType>(i)));
            // Selects the container that matches the current type. For example, if
            // CredentialType.Value is Embedded, the Embedded entry is selected and the setter
            // writes Embedded back. If no entry matches, the selection and the value both become
            // null.
            SelectedCredentialsType = ConnectionCredentials.FirstOrDefault(i => i.Field == CredentialType.Value);
            RaisePropertyChanged(nameof(ConnectionCredentials));
        }


        /// <summary>
        /// Resolves the credentials to assign to one item, given that item's current credentials. A
        /// null type yields null.
        /// </summary>
        protected Credentials GetCredentials(Credentials credentials)
        {
            switch (CredentialType.Value)
            {
                case CredentialsType.Embedded:
                    // Items that were not embedded before all receive the same shared
                    // embeddedCredentials object.
                    if (credentials?.CredentialsType != CredentialsType.Embedded)
                    {
                        return embeddedCredentials;
                    }

                    // Only edited fields are copied into an existing embedded credential, so each
                    // item keeps its own user name or password when that field was left untouched.
                    if (UserName.HasChanges)
                    {
                        (credentials as EmbededCredentials).UserName = UserName.Value;
                    }

                    if (Password.HasChanges)
                    {
                        (credentials as EmbededCredentials).Password = Password.Value;
                    }

                    return credentials;
                case CredentialsType.Inherited:
                    return inheritedCredentials;
                case CredentialsType.SecretServer:
                    // An item that already points at the same secret id in the same repository
                    // keeps its own object. Any other item gets the shared secret object that Save
                    // fills.
                    if (credentials?.CredentialsType == CredentialsType.SecretServer
                        && SecretId.Value == (credentials as SecretServerCredentials).SecretId
                        && SecretRepositoryId.Value == (credentials as SecretServerCredentials).SecretRepositoryId)
                    {
                        return credentials;
                    }
                    return secretServerCredentials;
            }

            return null;
        }

        async void SelectSecretAction(bool clear = false)
        {
            // With clear set, no dialog opens and the response stays null.
            SelectSecretServerSecretResponse response = clear ? null : await navigationService.Navigate<SelectSecretServerSecretDialogViewModel, DummyRequest, SelectSecretServerSecretResponse>(new DummyRequest());

            // `&&` binds tighter than `||`, so this runs for a confirmed pick or for a clear. A
            // cancelled dialog leaves the current secret untouched.
            if (response != null && response.Result || clear)
            {
                // On clear, every secret field and the URL become null through the
                // null-conditional reads.
                SelectedSecret = response?.SelectedSecret;
                SecretId.Value = SelectedSecret?.Id;
                SecretName.Value = SelectedSecret?.Name;
                SecretRepositoryId.Value = SelectedSecret?.RepositoryId;
                secretServerCredentials.SecretServerUrl = response?.SelectedSecretSecretServerUrl;
            }

            // Commands are refreshed even after a cancel, so their enabled state always follows
            // the current fields.
            UpdateCommands();
        }

        void SetPasswordAction(SecureString securePassword)
        {
            // A null SecureString clears the password.
            Password.Value = securePassword?.ToSecStr();
        }

        protected bool CredentialsHasChanges
        {
            get
            {
                if (!EditCredentials)
                {
                    return false;
                }

                if (CredentialType.HasChanges)
                {
                    // Switching to secret-server credentials counts as a change only once a secret
                    // id is set. For example, picking SecretServer without choosing a secret
                    // returns false.
                    return CredentialType.Value != CredentialsType.SecretServer || !string.IsNullOrWhiteSpace(SecretId.Value);
                }

                // When the type is unchanged, only edits to the fields of that type count.
                // Inherited credentials have no fields, so they report no change.
                switch (CredentialType.Value)
                {
                    case CredentialsType.Embedded:
                        return UserName.HasChanges || Password.HasChanges;
                    case CredentialsType.SecretServer:
                        return SecretId.HasChanges || SecretRepositoryId.HasChanges;
                }

                return false;
            }
        }

        /// <summary>
        /// Does nothing unless credential editing is on. Inherited credentials need no values, so
        /// they fall through the switch.
        /// </summary>
        protected void Save()
        {
            if(!EditCredentials)
            {
                return;
            }

            switch (CredentialType.Value)
            {
                case CredentialsType.Embedded:
                    //force setting the values because the bindings may not be done
                    UserName.Save(true);
                    Password.Save(true);
                    return;
                case CredentialsType.SecretServer:
                    // Without a secret picked in this dialog, the shared secret object keeps its
                    // previous contents.
                    if (SelectedSecret == null)
                    {
                        return;
                    }
                    secretServerCredentials.SecretId = SelectedSecret.Id;
                    secretServerCredentials.SecretName = SelectedSecret.Name;
                    secretServerCredentials.SecretRepositoryId = SelectedSecret.RepositoryId;
                    secretServerCredentials.SecretTemplateName = (SelectedSecret.Secret as SecretServerSecret).TempleteName;
                    return;
            }
        }
    }
}
