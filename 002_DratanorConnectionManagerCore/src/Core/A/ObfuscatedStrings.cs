using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// The obfuscator's string table (its encrypted data is not in the repo): the strings Core's callers read by offset,
    /// worked out from each caller (TextProviderBuilder builds the localization file list with LocalizationConstants'
    /// names; DomainValidationManager logs rejected domains; SecretServerUrlApprovalManager asks the user; the secrets grid's columns are named after the model properties they show).
    /// </summary>
    internal static class c864de68df4cd3df2fa0aff28d28d2616
    {
        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            // TextProviderBuilder: namespace, resource root, default and other localization folders
            [7451] = global::Dratanor.ConnectionManager.Core.Localization.LocalizationConstants.Namespace,
            [7622] = global::Dratanor.ConnectionManager.Core.Localization.LocalizationConstants.RootFolderForResources,
            [7602] = "en-US",
            [7613] = "de-DE",
            // TextProviderBuilder: files that are not view models
            [7502] = global::Dratanor.ConnectionManager.Core.Localization.LocalizationConstants.ValidationMessagesFileName,
            [7566] = global::Dratanor.ConnectionManager.Core.Localization.LocalizationConstants.EnumLocalizationFileName,
            [7539] = global::Dratanor.ConnectionManager.Core.Localization.LocalizationConstants.ErrorMessagesFileName,
            // TextProviderBuilder: type names with a text file
            [18371] = "ViewModel",
            [18402] = "ViewModelBase",
            [18421] = "ConnectionManager",
            [146] = "SessionManager",
            [18456] = "ConfigurationManager",
            [18495] = "SecretServerSecretManager",
            [18558] = "ExternalLauncherManager",
            // SecretsGridMetadataProvider (StringDecryptor): grid columns, as column name, header and the mapped property
            [1128] = "Name",
            [1158] = "FolderPath",
            [6364] = "ComputerName",
            [6393] = "Computer Name",
            [6424] = "TemplateName",
            [6449] = "Template Name",
            [6480] = "TempleteName",
            [6505] = "Folder Path",
            [6528] = "RepositoryName",
            [6561] = "Repository Name",
            [6596] = "HidePassword",
            [6621] = "Hide Password",
            [6648] = "RequiresComment",
            [6679] = "Requires Comment",
            [6712] = "RequiresApproval",
            [6747] = "Requires Approval",
            [6784] = "HeartBeat",
            [6805] = "Heartbeat",
            [6828] = "CheckoutEnabled",
            [6861] = "Checkout Enabled",
            [6896] = "DoubleLockEnabled",
            [6927] = "Double Lock Enabled",
            [6960] = "Machine",
            [6975] = "InheritsPermissions",
            [7014] = "Inherits Permissions",
            [7055] = "DaysUntilExpiration",
            [7094] = "Days Until Expiration",
            [7137] = "CheckedOut",
            [7162] = "Checked Out",
            [7189] = "Created",
            [7208] = "LastAccessed",
            // DomainValidationManager
            [7651] = "Domain {Host} is not in the allowed domains: {AllowedDomains}",
            [5682] = ", ",
            [7768] = "Url {Url} is not a valid absolute url",
            // SecretServerUrlApprovalManager (SecretServerUrlApprovalManager.cs): log texts and NotifyDialogViewModel text keys
            [7863] = "Admin trusted Secret Server urls could not be read: {Message}",
            [18621] = "Invalid Secret Server url: ",
            [18676] = "Secret Server url {Url} was reviewed before",
            [18773] = "ss_url_rejected_message",
            [8659] = "close_button",
            [18834] = "ss_url_approval_message",
            [18907] = "Secret Server url {Url} reviewed by the user",
            // SecretServerRepositoryContentManager: web pages of a vault, error texts and NotifyDialogViewModel text keys
            [5850] = "The repository is not a Secret Server repository.",
            [5871] = "/app/#/secrets/new",
            [5932] = "/app/#/secrets/new",
            [5983] = "?folderId=",
            [12599] = "Exactly one Secret Server secret can be edited.",
            [12818] = "/SecretView.aspx?secretid=",
            [12864] = "/app/#/secrets/",
            [12847] = "/general",
            [12973] = "/app/#/secrets/",
            [12895] = "edit_secret_error_title",
            [12932] = "edit_secret_url_unavailable_message",
            // SecretServerSecretManager.ExtendCheckoutSecret: locked vault error, text resource and its keys
            [13014] = "The Secret Server vault is locked.",
            [13283] = "SecretServerSecretManager",
            [13332] = "extend_checkout_caption",
            [13395] = "extend_checkout_label",
            [13456] = "extend_checkout_ok",
        };

        internal static string c2307e5884d02ae647a8821099679054b(int offset) => Strings[offset];
    }

    /// <summary>The same string table as SessionManager.OpenSession reads it.</summary>
    internal static class EncryptedStrings
    {
        private static readonly Dictionary<int, string> Strings = new Dictionary<int, string>
        {
            // SessionManager.OpenSession: log texts with the Secret Server session id and the session id
            [15318] = "Opening the view model of Secret Server Session {secretServerSessionId} and Session {sessionId}...",
            [15544] = "The view model of Secret Server Session {secretServerSessionId} and Session {sessionId} is open.",
        };

        internal static string Get(int offset) => Strings[offset];
    }

    /// <summary>The same string table as SecretsGridMetadataProvider reads it.</summary>
    internal static class StringDecryptor
    {
        internal static string Decrypt(int offset) => c864de68df4cd3df2fa0aff28d28d2616.c2307e5884d02ae647a8821099679054b(offset);
    }
}
