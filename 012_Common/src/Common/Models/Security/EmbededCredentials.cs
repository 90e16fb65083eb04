/*
 * Credentials kept directly as a user name and a SecStr password. The password is written to and
 * read from JSON through SecStrNewtonsoftJsonConverter and is released by Dispose.
 */
using Dratanor.ConnectionManager.SecureStrings;
using Dratanor.ConnectionManager.SecretServer.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models.Security
{
    public class EmbededCredentials : Credentials, IDisposable
    {
        public EmbededCredentials() : base(CredentialsType.Embedded)
        {
        }

        public virtual string UserName { get; set; }

        [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
        public virtual SecStr Password { get; set; }

        /// <summary>
        /// The user name goes out as a plain Value, but the password goes out only as SecureValue
        /// flagged IsPassword.
        /// </summary>
        public override IEnumerable<SecretProperty> GetProperties()
        {
            return new List<SecretProperty> { new SecretProperty { Name = "Username", Value = UserName }, new SecretProperty { Name = "Password", SecureValue = Password, IsPassword = true } };
        }

        /// <summary>
        /// Releases the password the property holds; a null Password is skipped.
        /// </summary>
        public void Dispose()
        {
            Password?.Dispose();
        }
    }
}
