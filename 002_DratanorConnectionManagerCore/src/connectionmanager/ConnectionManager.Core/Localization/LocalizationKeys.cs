namespace Dratanor.ConnectionManager.Core.Localization
{
    /// <summary>Text keys the managers pass to dialogs and the text provider (each key is its own name).</summary>
    public static class LocalizationKeys
    {
        public const string ERROR_CONNECTION_NONTLSSOURCE_INFO = nameof(ERROR_CONNECTION_NONTLSSOURCE_INFO);
        public const string ERROR_INVALIDURLFORMAT = nameof(ERROR_INVALIDURLFORMAT);
        public const string ErrorDialogGetSecretForRDPAndSSH = nameof(ErrorDialogGetSecretForRDPAndSSH);
        public const string ErrorDialogGetSecretWebContentError = nameof(ErrorDialogGetSecretWebContentError);
        public const string Label_Cancel = nameof(Label_Cancel);
        public const string Label_Ok = nameof(Label_Ok);
        public const string NotificationMoveFolderTitle = nameof(NotificationMoveFolderTitle);
        public const string NotificationMoveMultipleItemsTitle = nameof(NotificationMoveMultipleItemsTitle);
        public const string NotificationMoveSecretTitle = nameof(NotificationMoveSecretTitle);
        public const string StartPageBitWardenImportSuccessMsg = nameof(StartPageBitWardenImportSuccessMsg);
        public const string StartPageCSVImportSuccessMsg = nameof(StartPageCSVImportSuccessMsg);
        public const string StartPageLastPassImportSuccessMsg = nameof(StartPageLastPassImportSuccessMsg);
        public const string StartPageOneSecretImportSuccessMsg = nameof(StartPageOneSecretImportSuccessMsg);
        public const string StartPageRoboFormImportSuccessMsg = nameof(StartPageRoboFormImportSuccessMsg);
        public const string TabLabelExternalApp = nameof(TabLabelExternalApp);
        public const string TLSVALIDATION_SELFSIGNED_CERT = nameof(TLSVALIDATION_SELFSIGNED_CERT);
        public const string YesNoDialogAreYouSureYouWantToDeleteFolder = nameof(YesNoDialogAreYouSureYouWantToDeleteFolder);
        public const string YesNoDialogAreYouSureYouWantToDeleteItems = nameof(YesNoDialogAreYouSureYouWantToDeleteItems);
        public const string YesNoDialogAreYouSureYouWantToDeleteSecret = nameof(YesNoDialogAreYouSureYouWantToDeleteSecret);
        public const string YesNoDialogDoYouWishToUpdateFormulas = nameof(YesNoDialogDoYouWishToUpdateFormulas);
        public const string YesNoDialogNoteThatTheseSettingsWillOnlyBeApplied = nameof(YesNoDialogNoteThatTheseSettingsWillOnlyBeApplied);
        public const string YesNoDialogPassphraseFormulasInSelectedCredentials = nameof(YesNoDialogPassphraseFormulasInSelectedCredentials);
        public const string YesNoDialogThisActionCanNotBeUndone = nameof(YesNoDialogThisActionCanNotBeUndone);
    }
}

namespace Dratanor.ConnectionManager.Core.Utils
{
    /// <summary>Text keys of the configuration dialogs (each key is its own name).</summary>
    public static class LocalizationKeysConstants
    {
        public const string UiActionInfoRecreateDatabase = nameof(UiActionInfoRecreateDatabase);
        public const string UiActionInfoSharedConfigurationFileFound = nameof(UiActionInfoSharedConfigurationFileFound);
        public const string UiActionInfoUserConfigurationFileFound = nameof(UiActionInfoUserConfigurationFileFound);
        public const string UiLabelCancel = nameof(UiLabelCancel);
        public const string UiLabelContinueAndOverwriteCurrentData = nameof(UiLabelContinueAndOverwriteCurrentData);
        public const string UiLabelContinueAndOverwriteSharedData = nameof(UiLabelContinueAndOverwriteSharedData);
        public const string UiLabelRecreateDatabase = nameof(UiLabelRecreateDatabase);
        public const string UiLabelUseSharedDataFile = nameof(UiLabelUseSharedDataFile);
        public const string UiMessageSharedDataDetectedDo = nameof(UiMessageSharedDataDetectedDo);
        public const string UiMessageUnableToLoadDatabase = nameof(UiMessageUnableToLoadDatabase);
        public const string UiParagraphConnectionManagerStoreDictionariesEncryptedOnCurrentMachineUser = nameof(UiParagraphConnectionManagerStoreDictionariesEncryptedOnCurrentMachineUser);
    }
}
