/*
 * Registers an AutoMapper mapping that builds a Credentials object from an ExternalSecret's
 * property bag. The credentials type value chooses between embedded credentials, inherited
 * credentials or none. Notes about defaults used and unrecognised types are added to the secret's
 * DefaultValues and WrongValues lists.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Models.Security;
using Dratanor.ConnectionManager.ExternalStorage.Models;
using Dratanor.ConnectionManager.ExternalStorage.Models.Rdp;
using Dratanor.ConnectionManager.SecureStrings;
using System;

namespace Dratanor.ConnectionManager.ExternalStorage.Converters
{
    internal sealed class CredentialsProfile : Profile
    {
        public CredentialsProfile()
        {
            // Credentials            
            CreateMap<ExternalSecret, Credentials>()            
            .ConvertUsing((e, c) => ImportCredentials(e));
        }

        private Credentials ImportCredentials(ExternalSecret externalSecret)
        {
            Credentials credentials = null;

            var type = GetStringValue(externalSecret, Names.Credentials.Type);

            // A missing type is handled like the username type; an unrecognised value yields null
            // credentials plus a WrongValues entry.
            switch (type)
            {
                case null:
                case Values.Credentials.Type.Username:
                    var credentialsOption = GetStringValue(externalSecret, Names.Credentials.UserName);
                    var useDefaultCredentials = !string.IsNullOrEmpty(credentialsOption);

                    // Only a non-empty user name produces credentials here; otherwise the result
                    // stays null, but the default note below is still recorded.
                    if (useDefaultCredentials)
                    {
                        credentials = GetCredentials(externalSecret, credentialsOption);
                    }

                    externalSecret.DefaultValues.Add($"Credentials type: User {(useDefaultCredentials ? "=>[Global default user credentials]" : "(empty)")}");
                    break;
                case Values.Credentials.Type.Embedded:
                    // Unlike the username case, credentials are built even when the user name is
                    // absent. With domain "CORP" and no user name, UserName becomes "CORP\".
                    credentials = GetCredentials(externalSecret, GetStringValue(externalSecret, Names.Credentials.UserName));
                    break;
                case Values.Credentials.Type.Inherited:
                    credentials = new InheritedCredentials();
                    break;
                default:
                    externalSecret.WrongValues.Add($"Credentials type: {type}");
                    break;
            }
            return credentials;
        }

        private EmbededCredentials GetCredentials(ExternalSecret externalSecret, string userName)
        {
            var domain = GetStringValue(externalSecret, Names.Credentials.Domain);

            var embededCredentials = new EmbededCredentials
            {
                UserName = string.IsNullOrEmpty(domain) ? userName : domain + @"\" + userName,
                Password = GetStringValue(externalSecret, Names.Credentials.Password)?.ToSecStr()
            };
            return embededCredentials;
        }

        /// <summary>
        /// Returns null both when the key is absent and when its value is not a string, so callers
        /// treat these alike.
        /// </summary>
        private string GetStringValue(ExternalSecret externalSecret, string key)
            => externalSecret.PropertyValues.TryGetValue(key, out var value) && value is string str ? str : null;
    }
}
