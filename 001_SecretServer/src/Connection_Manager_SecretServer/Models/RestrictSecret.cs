/*
 * Mutable holder for restriction request parameters; strings default to null, ForseCheckout to
 * false, and nothing validates them.
 */
namespace Dratanor.ConnectionManager.SecretServer.Models
{
    public class RestrictSecret
    {
        public string SecretId { get; set; }
        public string Comment { get; set; }
        public string TicketSystemId { get; set; }
        public string TicketNumber { get; set; }
        public string DoubleLockPassword { get; set; }
        public bool ForseCheckout { get; set; }
    }
}
