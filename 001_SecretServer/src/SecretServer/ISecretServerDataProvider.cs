using System.Collections.Generic;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Connections;
using Dratanor.ConnectionManager.SecretServer.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer
{
    /// <summary>
    /// Encapsulate communication with SSServer - interface is shared between SecretServclrs and DesktopApp
    /// </summary>
    public interface ISecretServerDataProvider
    {
        /// <summary>
        /// AttachConnection and Connect have the same signatures as the members of the same names
        /// on IAccessSecretServerAlgorythm.
        /// </summary>
        void AttachConnection(IVaultConnection connection);

        Task Connect(SecretRepository repository);

        Task<IEnumerable<SecretTemplate>> GetSecretTemplates();

        Task<IEnumerable<TicketSystem>> GetTicketSystems();

        Task<AccessSecretResult> RequestSecretAccess(AccessSecret accessSecret);

        /// <summary>
        /// Returns a sequence, so one secret can have several access requests.
        /// </summary>
        Task<IEnumerable<AccessSecretResult>> GetSecretAccessRequests(string secretId);

        /// <summary>
        /// Takes the access request id, not the secret id.
        /// </summary>
        Task<AccessSecretResult> CancelSecretAccessRequest(string secretAccessId);

        /// <summary>
        /// Gets and unlocks secret.
        /// This will return same value as other endpoint methods if secret password is zero-length. Otherwise result secret restriction is returned.
        /// In latter case the display name and password strings are empty.
        /// </summary>
        Task<SecretData> GetRestrictedSecretData(RestrictSecret restrictSecret);

        /// <summary>
        /// Checks if the user has to supply a reason for the secret requests.
        /// </summary>
        Task<System.Tuple<bool, BadRequestResponse>> CheckRequireCommentStatus(RestrictSecret restrictSecret);

        /// <summary>
        /// Gets current user information
        /// </summary>
        /// <returns></returns>
        SecretUser GetCurrentUser();

        Task CheckinSecret(string secretId);

        /// <summary>
        /// The notes are sent along with the checkout extension request.
        /// </summary>
        Task<SecretCheckOutExtensionResponse> ExtendCheckoutSecret(string secretId, string notes);

        /// <summary>
        /// Get Connection Manager settings needed to adjust UI/commandbar
        /// Operation correrquires to refresh token and requires ActiveGroup and ActiveSite to be set
        /// </summary>
        /// <returns></returns>
        Task<ConnectionManagerSettings> GetConnectionManagerSettings();

        /// <summary>
        /// Gets complete secretdata - used when refreshed secret is passed down directly to SecretSession
        /// </summary>
        Task<SecretData> GetSecretState(string secretId);

        /// <summary>
        /// Checkout takes the whole secret object, while check-in takes only its id.
        /// </summary>
        Task<SecretData> CheckoutSecret(SecretServerSecret secret);
        Task ChallengeMfaSecret(SecretServerSecret secret);
        Task UpdateSecretLauncherDetails(string secretId, SecretLauncher launcher);
        /// <summary>
        /// Returns raw bytes. The slug names the item inside the secret given by secretId.
        /// </summary>
        Task<byte[]> GetSecretFileBySlug(string secretId, string slug);
        Task<Models.SecretServer.SecretModel> GetSecretFields(string secretId);
    }
}
