namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum SecretType
    {
        Rdp,
        Ssh,
        SecretServer,
        Web,
        ExternalApplication,
        Recent,
        ProtocolHandlerSecret,
        LocalAccount,
        DomainAccount,
        PasswordAssistedLogonurl,
        MfaUnlockUrl,
        SecureNote,
        Other,
        Any,
        OperationSSHCommand
    }
}
