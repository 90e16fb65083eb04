/*
 * Declares an MvvmCross messenger message with no data beyond its sender.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class LocalStorageLoadedMessage : MvxMessage
    {
        public LocalStorageLoadedMessage(object sender)
            : base(sender)
        {
        }
    }
}
