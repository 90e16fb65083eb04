/*
 * Declares an MvvmCross messenger message that carries only its sender and no other data.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class SessionManagerSessionsUpdated : MvxMessage
    {
        public SessionManagerSessionsUpdated(object sender)
            : base(sender)
        {
        }
    }
}
