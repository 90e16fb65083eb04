namespace Dratanor.ConnectionManager.SecretServer.Models
{
    /// <summary>
    /// A ticket system of the Secret Server that access requests and comments may refer to.
    /// </summary>
    public class TicketSystem
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public SecretServer.ForceRequireTicketSystemOptions ForceRequireTicketNumber { get; set; }

        public string DisplayMessage { get; set; }
    }
}

namespace Dratanor.ConnectionManager.SecretServer.Models.SecretServer
{
    /// <summary>
    /// What a ticket system requires before access: a ticket number, a comment, or both.
    /// </summary>
    public enum ForceRequireTicketSystemOptions
    {
        None,
        Ticket,
        Comment,
        Both
    }
}
