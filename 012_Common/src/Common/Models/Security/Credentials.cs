/*
 * Abstract base of the credential kinds: each subclass fixes CredentialsType once in its
 * constructor, and GetProperties lists the values it exposes as SecretProperty entries.
 */
using Dratanor.ConnectionManager.SecretServer.Models;
using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Common.Models.Security
{
    public abstract class Credentials
    {
        public abstract IEnumerable<SecretProperty> GetProperties();

        public Credentials(CredentialsType type)
        {
            CredentialsType = type;
        }
        public CredentialsType CredentialsType { get; private set; }
    }
}
