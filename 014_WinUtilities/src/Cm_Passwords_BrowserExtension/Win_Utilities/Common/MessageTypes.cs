/*
 * The three values a ConnectionManagerMessage Type can take.
 */
namespace Dratanor.ConnectionManager.WebPasswords.Common
{
    public enum MessageTypes
    {
        DataTransfer,
        CloseChannel,
        GetExtension
    }
}
