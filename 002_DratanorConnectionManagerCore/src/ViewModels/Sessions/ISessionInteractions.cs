/*
 * MvvmCross interactions that a view can subscribe to for closing the session or taking a
 * screenshot.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    using Interactions;
    using MvvmCross.ViewModels;

    public interface ISessionInteractions
    {
        MvxInteraction CloseSessionInteraction { get; }

        MvxInteraction<TakeScreenshotRequest> TakeScreenshotInteraction { get; }
    }
}
