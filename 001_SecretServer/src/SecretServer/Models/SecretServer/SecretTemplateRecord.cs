/*
 * Template record that adds an optional password type id, an optional secret count and an active
 * flag to SecretTempleteRecord.
 */
using System;

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    class SecretTemplateRecord : SecretTempleteRecord
    {
       
        public SecretTemplateRecord()
        {
        }

        public Nullable<int> passwordTypeId { get; set; }

        public Nullable<int> secretCount { get; set; }

        public bool active { get; set; }
    }
}
