/*
 * Declares a platform authentication client, built on the base client's HTTP setup and access
 * token, that requests device codes and tokens, exchanges a cookie token for a PlatformToken,
 * lists vaults and refreshes access tokens.
 */
using System;
using System.Threading.Tasks;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SecretServer;

namespace Dratanor.ConnectionManager.SecretServer.Clients
{
    interface IPlatformAuthClient : ISecretClientBase
    {
        Task<DeviceCodeResponse> GetDeviceCode(params System.Collections.Generic.KeyValuePair<string, string>[] args);

        Task<TokenResponse> GetDeviceToken(string deviceCode);

        Task<PlatformToken> GetTokenFromCookie(string token, Uri url);

        Task<VaultsList> GetVaultsList();

        Task<TokenResponse> CreateAccessTokenUsingRefreshToken(string refreshToken);
    }
}
