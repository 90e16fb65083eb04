/*
 * Mutable holder for the outcome of an access request; the flags are independent booleans, so
 * nothing stops conflicting combinations such as IsSuccess with IsCanceled.
 */
using System;

namespace Dratanor.ConnectionManager.SecretServer.Models
{
    public class AccessSecretResult
    {
        public bool IsSuccess { get; set; }
        public bool IsPending { get; set; }
        public bool IsCanceled { get; set; }
        public string ErrorMessage { get; set; }
        public string Id { get; set; }
        public DateTime RequestDate { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsApproved { get; set; }
    }
}
