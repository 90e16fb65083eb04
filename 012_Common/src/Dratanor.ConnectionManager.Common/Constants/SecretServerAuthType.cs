namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum SecretServerAuthType
    {
        Unknown,
        Local,
        Windows,
        OAuth,
        SsoOAuth,
        OAuthCert,
        Browser,
        BrowserDeviceCode,
        LogonServiceBrowserAuth
    }

    public enum SecretServerTwoFactorAuthType
    {
        None,
        PinCode,
        TwoFactorAuthEmail,
        TwoFactorAuthDuoWebApp,
        TwoFactorAuthDuoMobileApp,
        Fido2,
        ADPush
    }
}
