/*
 * Pairs a string payload with a MessageTypes value that classifies it.
 */
namespace Dratanor.ConnectionManager.WebPasswords.Common
{
    public class ConnectionManagerMessage
    {
        public string Data { get; set; }
        public MessageTypes Type { get; set; }
    }
}
