namespace Dratanor.ConnectionManager.Core.Localization
{
    /// <summary>
    /// Texts that SecretServerConnectAssistance reads as members of ILocalization and no part holds; they come from the
    /// SecretServerSecretManager text file.
    /// </summary>
    internal static class LocalizationTexts
    {
        extension(ILocalization localization)
        {
            public string DeleteLocalSecretsOnSave => localization.TryGetText("SecretServerSecretManager", "delete_local_secrets_on_save");

            public string RequestClearLocalSecretsdialogTitle => localization.TryGetText("SecretServerSecretManager", "request_clear_local_secrets_dialog_title");
        }
    }
}
