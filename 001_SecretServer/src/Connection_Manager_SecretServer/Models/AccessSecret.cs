/*
 * Plain mutable holder for a request to access a secret; nothing checks that StartDate precedes
 * ExpirationDate.
 */
using System;

namespace Dratanor.ConnectionManager.SecretServer.Models
{
    public class AccessSecret
    {
        public string SecretId { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string Comment { get; set; }
        public string TicketSystemId { get; set; }
        public string TicketNumber { get; set; }
    }
}
