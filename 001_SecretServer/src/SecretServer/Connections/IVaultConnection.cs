/*
 * Declares the public contract for a vault connection: setup from a URL, connecting, reconnecting
 * and closing, busy notifications, the signed-in user and settings, and access-token timing.
 */
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models;
using System;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.SecretServer.Connections
{
    public interface IVaultConnection
    {
        void Init(Uri url, bool bypassHttpsErrors);

        event EventHandler<EventArgs> OnBusyStarted;

        event EventHandler<EventArgs> OnBusyEnded;

        SecretUser User { get; }

        ConnectionManagerSettings ConnectionManagerSettings { get; }

        bool BypassHttpsErrors { get; set; }

        bool IsSecretStateMethodAllowed { get; }

        bool? IsSupportNewEditSecretUrl { get; }

        bool UsedStoredCredentials { get; set; }

        SecretServerRepository Repository { get; set; }

        /// <summary>
        /// TokenExpiresOn is nullable, unlike TokenCreatedOn, so code that reads it must handle a
        /// missing value.
        /// </summary>
        DateTime? TokenExpiresOn { get; }

        DateTime TokenCreatedOn { get; }

        long TokenExpiresIn { get; }

        void Close();

        Task<bool> CheckConnection();

        /// <summary>
        /// The optional TaskCompletionSource carries a CancelationReasonEnum result and may be
        /// omitted, in which case it is null.
        /// </summary>
        Task<bool> ConnectToSecretServer(SecretServerRepository secretServerRepository, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource = null);

        Task Reconnect(bool isNetworkFailure);

        Task WaitSyncReconnect();

        void SetAccessToken(string accessToken, string refreshToken, long expiresIn);

        Task ChallengeMfaSecret(SecretServerSecret secret);

        Task<PlatformToken> ChallengeMfaExternal(SecretServerSecret secret, TaskCompletionSource<CancelationReasonEnum> cancelTaskCompletionSource);
    }

    /// <summary>
    /// Lists the reasons a cancellation source can carry; Cancel, as the first member, is the
    /// default value 0.
    /// </summary>
    public enum CancelationReasonEnum
    {
        Cancel,
        Refresh,
        NewConnection
    }
}
