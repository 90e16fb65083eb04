/*
 * Declares an MvvmCross messenger message that carries nothing beyond the sender given to
 * MvxMessage.
 */
using MvvmCross.Plugin.Messenger;

namespace Dratanor.ConnectionManager.Core.Messages
{
    public class AppExitInSilentModeMessage : MvxMessage
    {
        public AppExitInSilentModeMessage(object sender)
            : base(sender)
        {
        }
    }
}
