/*
 * Base view model for dialogs that edit a repository entity's credentials. It shows which
 * credentials the entity would inherit from its parent folder, lets the user pick embedded,
 * inherited or Secret Server credentials, and builds the result. Prepare resolves the parent
 * folder's effective credentials through the local repository manager and fills the read-only
 * parent fields. SetCredentials loads existing credentials into the editable properties, and
 * GetCredentials turns those properties back into a Credentials object. IsEqualCredentials and
 * CanSaveCredentials compare and check that state for derived dialogs, and SelectSecretCommand
 * fills the Secret Server fields from a separate secret picker dialog.
 */
using Dratanor.ConnectionManager.Common.Interfaces;
using System;
using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using MvvmCross.Navigation;
using Dratanor.ConnectionManager.Core.Managers;
using System.Linq;
using Dratanor.ConnectionManager.Core.Dialogs.Interactions;
using Dratanor.ConnectionManager.Core.Utils;
using Dratanor.ConnectionManager.Core.ViewModels.Navigation;
using Dratanor.ConnectionManager.SecureStrings;
using MvvmCross.Commands;
using System.Security;
using System.Net;
using Dratanor.ConnectionManager.Core.Localization;

namespace Dratanor.ConnectionManager.Core.Dialogs.ViewModels
{
    public abstract class RepositoryEntityDialogViewModel<TRequest, TResponse>
        : DialogWithValidationViewModelBase<TRequest, TResponse>
        where TRequest : RepositoryEntityRequest
        where TResponse : class
    {
        /// <summary>
        /// Used only in Prepare, to find the ancestor folder whose credentials an inheriting parent
        /// folder resolves to.
        /// </summary>
        private readonly ILocalRepositoryContentManager localSecretManager;
        /// <summary>
        /// Protected so derived dialogs can read the same settings; here it only drives
        /// DisableStoreCredentials.
        /// </summary>
        protected readonly IAppSettings appSettings;
        private string parentFolderCredentialsHeader = "";
        private string userName = "";
        private string secretName = "";
        private SecretViewModel selectedSecret;
        private CredentialsType selectedCredential;
        private string parentFolderCredentialsValue;
        private string parentFolderCredentialsPath;
        private SecureString securePassword;
        private bool disableStoreCredentials;

        public RepositoryEntityDialogViewModel(
            IMvxNavigationService navigationService,
            ILocalization localization,
            IValidation validation,
            IAppWaitStateManager appWaitStateManager,
            ILocalRepositoryContentManager localSecretManager,
            IAppSettings appSettings)
            : base(navigationService, localization, validation, appWaitStateManager)
        {
            this.localSecretManager = localSecretManager;
            this.appSettings = appSettings;
            // Both commands are created once in the constructor, so views can bind to them for the
            // dialog's whole lifetime.
            SelectSecretCommand = new MvxCommand(SelectSecretAction);
            SetPasswordCommand = new MvxCommand<SecureString>(SetPasswordAction);
        }

        /// <summary>
        /// Gets the SetPasswordCommand command
        /// </summary>
        public IMvxCommand<SecureString> SetPasswordCommand { get; private set; }

        /// <summary>
        /// Gets the SelectSecretCommand command
        /// </summary>
        public IMvxCommand SelectSecretCommand { get; private set; }

        /// <summary>
        /// Holds the parent folder's effective credentials as resolved by Prepare. It is null when
        /// there is no parent folder or nothing could be resolved.
        /// </summary>
        public Credentials Credentails { get; set; }

        public CredentialsType CredentialsType { get; set; }

        /// <summary>
        /// Id of the selected repository.
        /// </summary>
        public string SecretRepositoryId { get; set; }

        /// <summary>
        /// Filled together with SecretRepositoryId and SecretId, either by SetCredentials or by a
        /// secret chosen in SelectSecretAction, and copied into SecretServerCredentials by
        /// GetCredentials.
        /// </summary>
        public string SecretRepositoryUrl { get; set; }
        public string SecretTemplateName { get; set; }

        /// <summary>
        /// Secret id of the selected secret.
        /// </summary>
        public string SecretId { get; set; }

        public string SecretName
        {
            get => secretName;
            set
            {
                secretName = value;
                RaisePropertyChanged("SecretName");
            }
        }

        /// <summary>
        /// Gets or sets the UserName property value
        /// </summary>
        public string UserName
        {
            get => userName;
            set
            {
                userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        // Gets or sets the secure password value
        public SecureString SecurePassword
        {
            // The bound value lives only here as a SecureString. It is set directly by
            // SetPasswordCommand or indirectly through the Password setter.
            get => securePassword;
            set
            {
                securePassword = value;
                // The change is raised under the name "Password", so bindings on the Password
                // property are told to refresh.
                RaisePropertyChanged("Password");
            }
        }

        public string Password
        {
            // The getter always returns an empty string, so the stored password is never exposed
            // as plain text through this property.
            get => "";
            // Converts incoming plain text into the SecureString held by SecurePassword;
            // SetCredentials uses this path to load an existing password.
            set => SecurePassword = value.ToSecureString();
        }

        /// <summary>
        /// Set only by SelectSecretAction. IsEqualCredentials reads it to tell whether the user has
        /// actually picked a secret after switching to Secret Server.
        /// </summary>
        public SecretViewModel SelectedSecret
        {
            get => selectedSecret;
            set
            {
                selectedSecret = value;
                RaisePropertyChanged("SelectedSecret");
            }
        }

        public CredentialsType SelectedCredential
        {
            get => selectedCredential;
            set
            {
                selectedCredential = value;
                RaisePropertyChanged("SelectedCredential");
            }
        }

        public string ParentFolderCredentialsHeader
        {
            get => parentFolderCredentialsHeader;
            set
            {
                parentFolderCredentialsHeader = value;
                RaisePropertyChanged("ParentFolderCredentialsHeader");
            }
        }


        public string ParentFolderCredentialsValue
        {
            get => parentFolderCredentialsValue;
            set
            {
                parentFolderCredentialsValue = value;
                RaisePropertyChanged("ParentFolderCredentialsValue");
            }
        }

        public string ParentFolderCredentialsPath
        {
            get => parentFolderCredentialsPath;
            set
            {
                parentFolderCredentialsPath = value;
                RaisePropertyChanged("ParentFolderCredentialsPath");
            }
        }

        /// <summary>
        /// True when the settings do not allow saving credentials for local secrets; set in
        /// Prepare.
        /// </summary>
        public bool DisableStoreCredentials
        {
            get => disableStoreCredentials;
            set
            {
                disableStoreCredentials = value;
                RaisePropertyChanged("DisableStoreCredentials");
            }
        }

        /// <summary>
        /// A new list with every CredentialsType value, in declaration order, is built on each read
        /// and used as the choice list for SelectedCredential.
        /// </summary>
        public IList<CredentialsType> ConnectionCredentials => System.Enum.GetValues(typeof(CredentialsType)).Cast<CredentialsType>().ToList();

        /// <summary>
        /// Prepare the dialog with data.
        /// </summary>
        public override async void Prepare(TRequest request)
        {
            // The base request handling runs first; after it, credentials are resolved from
            // request.ParentFolder.
            base.Prepare(request);

            DisableStoreCredentials = !appSettings.IsSavingCredentialsForLocalSecretsAllowed;

            Dratanor.ConnectionManager.Common.Models.SecretFolder? parentFolderResolvingCredentialsFrom = null;

            // Cleared before resolution so that an unresolved case leaves Credentails null rather
            // than a value from an earlier call.
            Credentails = null;

            if (request.ParentFolder != null)
            {
                // A folder with its own non-inherited credentials is used directly; a folder with
                // no credentials or inherited ones asks the manager for the folder the inheritance
                // resolves to.
                if (request.ParentFolder.Credentials != null && request.ParentFolder.Credentials.CredentialsType != CredentialsType.Inherited)
                {
                    parentFolderResolvingCredentialsFrom = request.ParentFolder;
                    Credentails = request.ParentFolder.Credentials;
                }
                else
                {
                    var result = await localSecretManager.GetParentCredentialsInheritedFrom(request.ParentFolder);
                    // Both the resolved folder and its credentials must be present. Otherwise
                    // Credentails stays null and the "no credentials" text is shown.
                    if(result != null && result.Credentials != null)
                    {
                        Credentails = result.Credentials;
                        parentFolderResolvingCredentialsFrom = result;
                    }
                }
            }

            // Credentails and parentFolderResolvingCredentialsFrom are assigned together in both
            // branches above, so FullPath is read only when a source folder exists.
            ParentFolderCredentialsPath =
                Credentails != null
                ? parentFolderResolvingCredentialsFrom.FullPath
                : TextSource.GetText("TextBlock_NoCredentials");

            // Only embedded and Secret Server credentials fill the header and value; for any other
            // type these two properties keep the values they already had.
            if (Credentails is EmbededCredentials credentials)
            {
                // For example, embedded credentials with UserName "" or "  " get the
                // TextBlock_EmptyCredentials header, and any other user name gets
                // TextBlock_Credential.
                ParentFolderCredentialsHeader = TextSource.GetText(string.IsNullOrWhiteSpace(credentials.UserName) ? "TextBlock_EmptyCredentials" : "TextBlock_Credential");
                ParentFolderCredentialsValue = credentials.UserName;
            }
            else if (Credentails is SecretServerCredentials secretCredentials)
            {
                ParentFolderCredentialsHeader = TextSource.GetText("TextBlock_Secret");
                ParentFolderCredentialsValue = secretCredentials.SecretName;
                // The parent's repository id becomes the default SecretRepositoryId for this
                // dialog.
                SecretRepositoryId = secretCredentials.SecretRepositoryId;
            }

            
        }

        /// <summary>
        /// Set the embedded credentials to be displayed in the Credentials tab.
        /// </summary>
        public void SetCredentials(Credentials credentials)
        {
            // Null input selects None, which GetCredentials maps back to null.
            if (credentials == null)
            {
                SelectedCredential = CredentialsType.None;
                return;
            }

            // Each case copies the stored fields into the bound properties and sets
            // SelectedCredential last. A credentials type not listed here leaves every property
            // unchanged.
            switch (credentials.CredentialsType)
            {
                case CredentialsType.Embedded:
                    var embededCredentials = credentials as EmbededCredentials;
                    // The password is turned into plain text and passed through the Password
                    // setter, which converts it back into SecurePassword.
                    Password = embededCredentials.Password?.GetPlainText();
                    UserName = embededCredentials.UserName;
                    SelectedCredential = CredentialsType.Embedded;
                    break;
                case CredentialsType.Inherited:
                    SelectedCredential = CredentialsType.Inherited;
                    break;
                case CredentialsType.SecretServer:
                    var secretCredentials = credentials as SecretServerCredentials;
                    SecretRepositoryId = secretCredentials.SecretRepositoryId;
                    SecretRepositoryUrl = secretCredentials.SecretServerUrl;
                    SecretId = secretCredentials.SecretId;
                    SecretName = secretCredentials.SecretName;
                    SecretTemplateName = secretCredentials.SecretTemplateName;
                    SelectedCredential = CredentialsType.SecretServer;
                    break;
            }
        }

        /// <summary>
        /// Get the configured credentials.
        /// </summary>
        public Credentials GetCredentials()
        {
            // Builds a new object from the current bound properties on every call. None, or any
            // type not listed here, returns null.
            return SelectedCredential switch
            {
                CredentialsType.Embedded => new EmbededCredentials { Password = SecurePassword?.ToSecStr(), UserName = UserName },
                CredentialsType.Inherited => new InheritedCredentials(),
                CredentialsType.SecretServer => new SecretServerCredentials { SecretRepositoryId = SecretRepositoryId, SecretId = SecretId, SecretName = SecretName, SecretServerUrl = SecretRepositoryUrl, SecretTemplateName = SecretTemplateName },
                _ => null
            };
        }

        /// <summary>
        /// Compares the credentials the dialog would produce now with oldCredentials, so that a
        /// derived dialog can tell whether anything changed.
        /// </summary>
        protected virtual bool IsEqualCredentials(Credentials oldCredentials)
        {
            bool result = false;

            Credentials newCredentials = GetCredentials();

            if (newCredentials == null && oldCredentials == null)
            {
                result = true;
            }
            else if (newCredentials?.CredentialsType != oldCredentials?.CredentialsType)
            {
                if(newCredentials != null && newCredentials.CredentialsType == CredentialsType.SecretServer && SelectedSecret == null)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            else
            {
                // Reached only when both credential types match and at least one side is non-null,
                // which means both are non-null here.
                switch (newCredentials.CredentialsType)
                {
                    case CredentialsType.Embedded:
                        string oldPassword = (oldCredentials as EmbededCredentials).Password?.GetPlainText();
                        // The current SecurePassword is read as plain text through
                        // NetworkCredential so it can be compared with the old password.
                        string newPassword = new NetworkCredential(string.Empty, SecurePassword).Password;
                        // Null, empty and whitespace-only passwords all count as equal to each
                        // other. For example, old null and new "" gives true, provided the user
                        // names match exactly.
                        result = (oldPassword == newPassword || (string.IsNullOrWhiteSpace(oldPassword) && string.IsNullOrWhiteSpace(newPassword)))
                                    && (oldCredentials as EmbededCredentials).UserName == UserName;
                        break;
                    case CredentialsType.Inherited:
                        result = true;
                        break;
                    case CredentialsType.SecretServer:
                        // Secret Server credentials are compared only by SecretId and
                        // SecretRepositoryId; name, URL and template differences are ignored.
                        result = (oldCredentials as SecretServerCredentials).SecretId == SecretId && (oldCredentials as SecretServerCredentials).SecretRepositoryId == SecretRepositoryId;
                        break;
                }
            }

            return result;
        }

        protected virtual bool CanSaveCredentials()
        {
            // Saving is blocked only when Secret Server is selected and no secret id has been set;
            // every other selection passes.
            return !(SelectedCredential == CredentialsType.SecretServer && string.IsNullOrWhiteSpace(SecretId));
        }

        private void SetPasswordAction(SecureString securePassword)
        {
            SecurePassword = securePassword;
        }

        private async void SelectSecretAction()
        {
            // Opens the secret picker dialog and waits for its response. A null response, or one
            // whose Result is false, leaves all secret fields unchanged.
            var response = await navigationService.Navigate<SelectSecretServerSecretDialogViewModel, DummyRequest, SelectSecretServerSecretResponse>(new DummyRequest());
            if (response != null && response.Result)
            {
                SecretRepositoryId = response.SelectedSecret.RepositoryId;
                SecretRepositoryUrl = response.SelectedSecretSecretServerUrl;
                SelectedSecret = response.SelectedSecret;
                // SecretId and SecretName are taken from SelectedSecret after it has been
                // assigned, so all three describe the same picked secret.
                SecretId = SelectedSecret.Id;
                SecretName = SelectedSecret.Name;
                SecretTemplateName = (response.SelectedSecret.Secret as SecretServerSecret).TempleteName;
            }
        }
    }
}
