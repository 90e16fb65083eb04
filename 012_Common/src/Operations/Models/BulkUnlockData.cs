using System;
using System.Security;

namespace Dratanor.ConnectionManager.Common.Models
{
    /// <summary>
    /// Unlock data that may be applied to a set of secrets
    /// </summary>
    public sealed class BulkUnlockData
    {
        /// <summary>
        /// The start time of the access request window
        /// </summary>
        public DateTime? AccessRequestStartDate { get; set; }

        /// <summary>
        /// The end date of the access request window
        /// </summary>
        public DateTime? AccessRequestExpirationDate { get; set; }

        /// <summary>
        /// The comment that may be supplied
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// The ticket system associated with the ticket number
        /// </summary>
        public string TicketSystemId { get; set; }

        /// <summary>
        /// The ticket number that may be supplied
        /// </summary>
        public string TicketNumber { get; set; }

        /// <summary>
        /// The double lock password that may be supplied (Does not apply to web)
        /// </summary>
        public SecureString DoubleLockPassword { get; set; }
        
        /// <summary>
        /// Whether the checkout state of the secret has been confirmed.
        /// For bulk acceptances, we only want to prompt once before opening a group of secrets
        /// </summary>
        public bool CheckoutConfirmed { get; set; }

        /// <summary>
        /// Whether the context has access request data
        /// </summary>
        public bool HasAccessRequestData => this.AccessRequestStartDate.HasValue;

        /// <summary>
        /// Whether the context has any comment data
        /// </summary>
        public bool HasCommentData => !string.IsNullOrEmpty(this.Comment) || !string.IsNullOrEmpty(this.TicketNumber);

        /// <summary>
        /// Whether the context has double lock data
        /// </summary>
        public bool HasDoubleLockData => this.DoubleLockPassword != null;
    }
}
