/*
 * Declares a lookup from an import property name to a secret property name.
 */
using Dratanor.ConnectionManager.Common.Models;


namespace Dratanor.ConnectionManager.ExternalStorage
{
    public interface IPropertyMappingProvider
    {
        #region Public Methods

        string GetSecretProperty(string property);

        #endregion Public Methods
    }
}
