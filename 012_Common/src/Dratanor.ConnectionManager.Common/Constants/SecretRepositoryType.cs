namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum SecretRepositoryType
    {
        Local,
        SecretServer
    }
}
