/*
 * Declares how access tokens are obtained: from a user name and password, or renewed from an
 * earlier refresh token.
 */
using System.Threading.Tasks;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    internal interface ISecretServerAuthClient : ISecretClientBase
    {
        Task<TokenResponse> CreateAccessToken(string user, string password);

        Task<TokenResponse> CreateAccessTokenUsingRefreshToken(string refreshToken);
    }
}
