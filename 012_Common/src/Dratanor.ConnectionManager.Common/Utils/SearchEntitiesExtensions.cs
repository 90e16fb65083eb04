using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using MvvmCross;

namespace Dratanor.ConnectionManager.Common.Utils
{
    /// <summary>
    /// Provides methods to filter secret repositories and entities, order them based on given criteria.
    /// </summary>
    public static class SearchEntitiesExtensions
    {
        /// <summary>
        /// Determines whether the credentials of the given secret repository entity are from a secret server
        /// that matches the specified secret server ID.
        /// </summary>
        /// <param name="entity">The secret repository entity to check.</param>
        /// <param name="secretServerId">The ID of the secret server to match.</param>
        /// <returns>
        /// <c>true</c> if the credentials are not null, are of secret server type, 
        /// and the repository ID matches the given secret server ID; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCredentialsFromSecretServer(this SecretRepositoryEntity entity, string secretServerId)
        {
            // A null Credentials yields a null CredentialsType, which fails this test, so entities
            // without credentials return false.
            if (entity.Credentials?.CredentialsType != CredentialsType.SecretServer)
            {
                return false;
            }

            // This relies on CredentialsType.SecretServer always coming with a
            // SecretServerCredentials instance. Otherwise the as-cast gives null and reading
            // SecretRepositoryId throws.
            return (entity.Credentials as SecretServerCredentials).SecretRepositoryId == secretServerId;
        }

        /// <summary>
        /// Determines whether the given secret repository entity matches the specified request criteria.
        /// </summary>
        /// <param name="entity">The secret repository entity to check.</param>
        /// <param name="request">The request containing the filter text to match.</param>
        /// <returns>
        /// <c>true</c> if the filter text in the request is null or empty, or if the entity name contains the filter text; 
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMatch(this SecretRepositoryEntity entity, GetEntitiesRequest request)
        {
            // An empty filter matches every entity, including ones with a null Name, which string
            // IsMatch would reject with ArgumentNullException.
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return true;
            }

            // Throws ArgumentNullException when Name is null and a filter is set.
            return entity.Name.IsMatch(request.FilterText);
        }

        /// <summary>
        /// Determines whether the given secret repository matches the specified request criteria.
        /// </summary>
        /// <param name="entity">The secret repository to check.</param>
        /// <param name="request">The request containing the filter text to match.</param>
        /// <returns>
        /// <c>true</c> if the filter text in the request is null or empty, or if the repository name contains the filter text; 
        /// otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMatch(this SecretRepository entity, GetRepositoriesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return true;
            }

            return entity.Name.IsMatch(request.FilterText);
        }

        /// <summary>
        /// Determines if the string value matches the filter string (case-insensitive).
        /// </summary>
        /// <param name="value">The string value to check.</param>
        /// <param name="filter">The filter string to match against the value.</param>
        /// <returns><c>true</c> if the value contains the filter; otherwise, <c>false</c>.</returns>
        /// <exception cref="ArgumentNullException">Thrown if either the value or filter is null.</exception>
        public static bool IsMatch(this string value, string filter)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            if (filter == null)
            {
                throw new ArgumentNullException(nameof(filter));
            }

            // Both sides are lowercased with the invariant culture before an ordinal Contains, so
            // "Prod-DB" matches "db". An empty filter always matches.
            return value.ToLowerInvariant().Contains(filter.ToLowerInvariant());
        }

        /// <summary>
        /// Filters a list of secret repositories based on the specified filter text.
        /// </summary>
        /// <param name="repositories">The list of secret repositories to filter.</param>
        /// <param name="request">The request containing the filter text.</param>
        /// <returns>
        /// An enumerable collection of secret repositories that match the filter text.
        /// If the filter text is null or empty, the original collection is returned.
        /// </returns>
        public static IEnumerable<SecretRepository> Filter(this IEnumerable<SecretRepository> repositories, GetRepositoriesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                // Returns the same sequence instance, unfiltered, rather than a copy.
                return repositories;
            }

            // Where is deferred, so each repository is tested only when the result is enumerated,
            // against the request's FilterText at that time.
            return repositories.Where(r => r.IsMatch(request));
        }

        /// <summary>
        /// Filters a list of secret folders based on the specified filter text.
        /// </summary>
        /// <param name="folders">The list of secret folders to filter.</param>
        /// <param name="request">The request containing the filter text.</param>
        /// <returns>
        /// An enumerable collection of secret folders that match the filter text.
        /// If the filter text is null or empty, the original collection is returned.
        /// </returns>
        public static IEnumerable<SecretFolder> Filter(this IEnumerable<SecretFolder> folders, GetEntitiesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return folders;
            }

            // SecretFolder goes through the SecretRepositoryEntity overload of IsMatch, so folders
            // are matched by Name.
            return folders.Where(r => r.IsMatch(request));
        }

        /// <summary>
        /// Orders a list of secret repositories based on the specified sort criteria.
        /// </summary>
        /// <param name="repositories">The list of secret repositories to order.</param>
        /// <param name="request">The request containing the sort criteria.</param>
        /// <returns>
        /// An ordered enumerable collection of secret repositories.
        /// </returns>
        public static IOrderedEnumerable<SecretRepository> Order(this IEnumerable<SecretRepository> repositories, GetRepositoriesRequest request)
        {
            var isAscending = request.SortDirection == ListSortDirection.Ascending;
            // With bool keys, false sorts before true, so negating IsAutoload groups autoload
            // repositories together. The requested direction affects only this grouping; ThenBy
            // always orders names ascending within each group.
            return repositories.Order(_ => !_.IsAutoload, isAscending)
                .ThenBy(_ => _.Name);
        }

        /// <summary>
        /// Orders a list of secret folders based on the specified sort criteria.
        /// </summary>
        /// <param name="folders">The list of secret folders to order.</param>
        /// <param name="request">The request containing the sort criteria.</param>
        /// <returns>
        /// An ordered enumerable collection of secret folders.
        /// </returns>
        public static IOrderedEnumerable<SecretFolder> Order(this IEnumerable<SecretFolder> folders, GetEntitiesRequest request)
        {
            var isAscending = request.SortDirection == ListSortDirection.Ascending;
            // The key comes from the requested column, or the folder Name when the mapped
            // dictionary lacks that column. Each key evaluation runs a full AutoMapper map.
            return folders.Order(_ => _.GetPropertyValue(request.SortColumn), isAscending);
        }

        /// <summary>
        /// Filters a list of secrets based on the specified filter text.
        /// </summary>
        /// <param name="secrets">The list of secrets to filter.</param>
        /// <param name="request">The request containing the filter text.</param>
        /// <returns>
        /// An enumerable collection of secrets that match the filter text.
        /// If the filter text is null or empty, the original collection is returned.
        /// </returns>
        public static IEnumerable<Secret> Filter(this IEnumerable<Secret> secrets, GetEntitiesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return secrets;
            }

            return secrets.Where(secret => secret.IsMatch(request));
        }

        /// <summary>
        /// Orders a list of secrets based on the specified sort criteria.
        /// </summary>
        /// <param name="secrets">The list of secrets to order.</param>
        /// <param name="request">The request containing the sort criteria.</param>
        /// <returns>
        /// An ordered enumerable collection of secrets.
        /// </returns>
        public static IOrderedEnumerable<Secret> Order(this IEnumerable<Secret> secrets, GetEntitiesRequest request)
        {
            var isAscending = request.SortDirection == ListSortDirection.Ascending;

            // Secret keys are strings (see GetPropertyValue), so numeric columns compare as text,
            // e.g. "10" before "9".
            return secrets.Order(_ => _.GetPropertyValue(request.SortColumn), isAscending);
        }

        /// <summary>
        /// Filters a sequence of <see cref="SecretRepositoryEntity"/> based on the given request.
        /// </summary>
        /// <param name="entities">The sequence of <see cref="SecretRepositoryEntity"/> to filter.</param>
        /// <param name="request">The request containing filter criteria.</param>
        /// <returns>A filtered sequence of <see cref="SecretRepositoryEntity"/>.</returns>
        public static IEnumerable<SecretRepositoryEntity> Filter(this IEnumerable<SecretRepositoryEntity> entities, GetEntitiesRequest request)
        {
            if (string.IsNullOrEmpty(request.FilterText))
            {
                return entities;
            }

            return entities.Where(entity => entity.IsMatch(request));
        }

        /// <summary>
        /// Orders a sequence of <see cref="SecretRepositoryEntity"/> based on the given request.
        /// </summary>
        /// <param name="entities">The sequence of <see cref="SecretRepositoryEntity"/> to order.</param>
        /// <param name="request">The request containing order criteria.</param>
        /// <returns>An ordered sequence of <see cref="SecretRepositoryEntity"/>.</returns>
        public static IOrderedEnumerable<SecretRepositoryEntity> Order(this IEnumerable<SecretRepositoryEntity> entities, GetEntitiesRequest request)
        {
            var isAscending = request.SortDirection == ListSortDirection.Ascending;

            // Folders and secrets are split by the first key before the column key is compared.
            // Folder keys (raw values) are therefore only compared with other folder keys, and
            // secret keys (strings) only with secret keys. Keep this split if the first key
            // changes.
            return entities.Order(_ => _ is SecretFolder, false)
                           .ThenOrder(_ => _.GetPropertyValue(request.SortColumn), isAscending);
        }

        /// <summary>
        /// Gets the value of the specified property from a secret.
        /// </summary>
        /// <param name="secret">The secret object.</param>
        /// <param name="property">The name of the property.</param>
        /// <returns>The value of the property.</returns>
        private static object GetPropertyValue(this Secret secret, string property)
        {
            // The mapper is resolved from the MvvmCross container on every key evaluation. IMapper
            // must be registered before any sort runs.
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
            var secretRepositoryEntity = (SecretRepositoryEntity)secret;
            var objectProperty = mapper.Map<Dictionary<string, object>>(secretRepositoryEntity);
            // The dependency column has no direct value. SecretServerSecret sorts by Id, every
            // other secret by FileId.
            if (property == SharedConstants.MappingFieldHasDependency)
            {
                if (secret is SecretServerSecret)
                {
                    property = SharedConstants.MappingFieldId;
                }
                else
                {
                    property = SharedConstants.MappingFieldFileId;
                }
            }

            if (!objectProperty.TryGetValue(property, out var propertyValue))
            {
                // Unknown column names fall back to the secret's Name, so sorting never fails on a
                // bad column.
                propertyValue = secretRepositoryEntity.Name;
            }
            else if (propertyValue != null && !(propertyValue is string))
            {
                // Non-string values become strings so that all secret keys in one column share a
                // type. Null values stay null.
                propertyValue = propertyValue.ToString();
            }

            return propertyValue;
        }

        /// <summary>
        /// Gets the value of the specified field from a secret folder.
        /// </summary>
        /// <param name="secretFolder">The secret folder object.</param>
        /// <param name="field">The name of the field.</param>
        /// <returns>The value of the field.</returns>
        private static object GetPropertyValue(this SecretFolder secretFolder, string field)
        {
            var mapper = Mvx.IoCProvider.GetSingleton<IMapper>();
            var objectProperty = mapper.Map<Dictionary<string, object>>(secretFolder);
            // Unlike the secret overload, folder values are returned unconverted. An unknown field
            // falls back to Name.
            return objectProperty.TryGetValue(field, out var fieldValue) ? fieldValue : secretFolder.Name;
        }

        /// <summary>
        /// Gets the value of the specified property from a secret repository entity.
        /// </summary>
        /// <param name="entity">The secret repository entity object.</param>
        /// <param name="property">The name of the property to retrieve.</param>
        /// <returns>The value of the specified property from the entity or the entity name if no value is found.</returns>
        private static object GetPropertyValue(this SecretRepositoryEntity entity, string property)
        {
            // Any entity that is not a SecretFolder must be a Secret, or the cast throws
            // InvalidCastException.
            return entity is SecretFolder folder ? folder.GetPropertyValue(property) : ((Secret)entity).GetPropertyValue(property);
        }
    }
}
