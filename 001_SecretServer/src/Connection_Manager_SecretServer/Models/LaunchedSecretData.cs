/*
 * Internal holder for settings of a launched secret, pairing the service and session identifiers
 * with the launcher type, API version and service URL.
 */
using System;
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.SecretServer.Models
{
    class LaunchedSecretData
    {
        public bool BypassHttpsErrors { get; set; }
        public Guid SoapServiceGuid { get; set; }
        public Guid SecretServerSessionGuid { get; set; }
        public SecretType LauncherType { get; set; }
        public int SecretServerApiVersion { get; set; }
        public string SoapServiceUrl { get; set; }
    }
}
