/*
 * Lists the outcomes of trying to access a secret; None, at 0, is the default value.
 */
namespace Dratanor.ConnectionManager.SecretServer.Constants
{
    public enum AccessSecretError
    {
        /// <summary>
        /// Values are implicit and sequential, so the trailing numbers hold only while this order
        /// is kept; SecretCheckoutPending is 14 and AccessApproved is 15.
        /// </summary>
        None,
        NotAccessed,			// = 1
        SecretCheckedOut,		// = 2,
        RequiresCheckout,		// = 3,
        RequiresCheckoutAndComment,	// = 4,
        SecretAccessApprovalDenied,	// = 5,
        ValidateSecretAccessCommentRequired,	// = 6,
        SecretAccessDoubleLock,		// = 7,
        SecretAccessApprovalPending,	// = 8,
        AccessDenied,			// = 9,
        DoubleLockNoAccess,		// = 10,
        SecretAccessMfaRequired,	// = 11,
        SecretInactive,			// = 12,
        UnknownErrorCode,		// = 13
        SecretCheckoutPending,
        AccessApproved,
    }
}
