namespace Dratanor.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Keys of the application configuration (admin config, per-user config, environment defaults).
    /// </summary>
    public enum GeneralConfigKey
    {
        AppDataFolder,
        DefaultAppDataFolder,
        InstallerAppDataFolder,
        CompanySharedFolderName,
        LogLevel,
        DevModeKey,
        Encrypted,
        AESKey,
        DataTenant,
        RepositoryGuidsToRemove,
        DisableLocalVaultFeature,
        AutoReauthenticate,
        PreferredAuthentications,
        ShowDisconnectMessage,
        ConnectionTimeout,
        SSHConnectionTimeout,
        ScreenshotIntervalMilliseconds,
        AdjustableScreenshotIntervalList,
        ScreenshotsQueueLimit,
        SmartCardForceUse,
        DisableClipboardClientToServer,
        DisableClipboardServerToClient,
        ExcludeWebAuthNRedirectionFlag,
        UseSoftwareRenderMode,
        EnableNDIForSSLWindow,
        FixCertificateIssue,
        DisableSSHttpsCheck,
        DefaultTrustedSsServerUrls,
        AdminFingerprintData,
        CertificateClientProvider,
        CertificateThumbprintMap,
        UserSSLCertificateSelectingMode,
        UserSSLCertificatesThumbprint,
        ExternalBrowser,
        WebPasswordSupportedBrowsers,
        WebPasswordsAllowedExtensions,
        AppUpdateFeatures,
        TrainingDialogWebLauncherHide
    }
}
