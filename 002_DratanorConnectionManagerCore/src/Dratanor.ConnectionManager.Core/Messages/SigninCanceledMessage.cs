/*
 * Declares an MvvmCross messenger message with no data beyond the sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class SigninCanceledMessage : MvxMessage
    {
        public SigninCanceledMessage(object sender)
            : base(sender)
        {
        }
    }
}
