/*
 * Supplies column definitions for the secrets grid: one set for all columns, and separate sets for
 * the root, local, secret server and favorites views.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface ISecretsGridMetadataProvider
    {
        ColumnDefinition[] AllColumns { get; }
        ColumnDefinition[] RootColumns { get;  }
        ColumnDefinition[] LocalSecretsColumns { get; }
        ColumnDefinition[] SecretServerSecretsColumns { get; }
        ColumnDefinition[] FavoriteSecretsColumns { get; }
    }
}
