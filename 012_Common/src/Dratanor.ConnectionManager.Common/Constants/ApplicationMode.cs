namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum ApplicationMode
    {
        Initial,
        GUI,
        CLI,
        PowerShell,
        Browser,
        Local,
        SecretServer,
        Standalone,
        Encrypted,
        Insecure,
        Locked,
        TransformToOld
    }
}
