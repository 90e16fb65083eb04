/*
 * Metadata for a secret held in Secret Server: its template, access history, and checkout,
 * approval, double-lock and comment requirements. It also records the expiration countdown,
 * heartbeat and machine. The constructor fixes Type to SecretServer, which the inherited IsLocal
 * does not treat as local.
 */
using Dratanor.ConnectionManager.Common.Constants;
using System;

namespace Dratanor.ConnectionManager.Common.Models
{
    public class SecretServerSecret : Secret
    {
        public SecretServerSecret() : base(SecretType.SecretServer)
        {

        }
        public string TempleteId { get; set; }
        public string TempleteName { get; set; }
        public DateTime? LastAccessed { get; set; }
        public bool CheckoutEnabled { get; set; }
        public bool RequiresApproval { get; set; }
        public bool DoubleLockEnabled { get; set; }
        public bool CheckedOut { get; set; }
        public bool RequiresComment { get; set; }
        public DateTime Created { get; set; }
        public bool InheritsPermissions { get; set; }
        public int DaysUntilExpiration { get; set; }
        public bool HidePassword { get; set; }
        public string HeartBeat { get; set; }
        public string Machine { get; set; }
    }
}
