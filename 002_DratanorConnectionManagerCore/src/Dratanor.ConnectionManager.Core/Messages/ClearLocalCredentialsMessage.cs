/*
 * Declares an MvvmCross messenger message with no payload of its own, only the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class ClearLocalCredentialsMessage : MvxMessage
    {
        public ClearLocalCredentialsMessage(object sender)
            : base(sender)
        {
        }
    }
}
