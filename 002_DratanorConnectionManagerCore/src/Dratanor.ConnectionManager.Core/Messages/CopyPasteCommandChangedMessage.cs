/*
 * Declares an MvvmCross messenger message that holds only its sender and no other data.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class CopyPasteCommandChangedMessage : MvxMessage
    {
        public CopyPasteCommandChangedMessage(object sender)
            : base(sender)
        {
        }
    }
}
