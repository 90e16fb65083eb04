namespace Dratanor.ConnectionManager.Core.Managers
{
    /// <summary>
    /// The texts that ExternalLauncherManager and SecretServerSecretManager read from a resource class that no part holds.
    /// </summary>
    internal static class Resource
    {
        internal const string Launcher_Warning = "The launcher request holds parameters that are not allowed. Continue?";

        internal static class Strings
        {
            internal const string SecretServerAskToRequestAccessMessage = "The secret is not active. Request access to it?";
            internal const string SecretServerCheckInBeforeAccessDateMessage = "Your access request is approved, but its access period has not started yet.";
            internal const string SecretServerAskToUpdateRequestMessage = "An access request for the secret is waiting for approval.";
            internal const string SecretServerItemCheckedOutMessage = "The secret is checked out by another user.";
            internal const string Request = "Request";
        }
    }
}
