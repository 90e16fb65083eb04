/*
 * Contract for an asynchronous check on a SecretFolder that yields true or false.
 */
namespace Dratanor.ConnectionManager.Core.Validation.Rules
{
    using System.Threading.Tasks;
    using Dratanor.ConnectionManager.Common.Models;

    public interface IFolderIsUnequalValidator
    {
        /// <summary>
        /// useCachedSiblings is true when the caller omits it.
        /// </summary>
        Task<bool> Validate(SecretFolder folder, bool useCachedSiblings = true);
    }
}
