/*
 * Ties a SecretGroup to sessions that are added and removed asynchronously by their string ids.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    using System.Threading.Tasks;
    using Dratanor.ConnectionManager.Common.Models.Groups;

    public interface ISecretGroupViewModel
    {
        SecretGroup Group { get; }

        Task AddSession(string sessionId);

        Task RemoveSession(string sessionId);
    }
}
