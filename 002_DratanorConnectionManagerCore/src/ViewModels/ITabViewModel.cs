/*
 * Describes a tab that an MvvmCross view binds to. It holds read-only display data (tag, text,
 * group, color and an optional image), selection and full-screen state that the view can set, and
 * commands for closing, reconnecting and changing full-screen or wait state.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels
{
    using System.ComponentModel;
    using Constants;
    using Dratanor.ConnectionManager.Common.Models.Groups;
    using MvvmCross.Commands;

    /// <summary>
    /// Because it extends INotifyPropertyChanged, implementers can tell bound views when these
    /// properties change.
    /// </summary>
    public interface ITabViewModel : INotifyPropertyChanged
    {
        string Tag { get; }

        string Text { get; }

        SecretGroup Group { get; }

        bool Selected { get; set; }

        TabModelColor Color { get; }

        /// <summary>
        /// Nullable, so a tab may have no image.
        /// </summary>
        TabModelImage? Image { get; }

        string WindowId { get; set; }

        IMvxCommand CloseCommand { get; }

        IMvxCommand ReconnectCommand { get; }

        IMvxCommand<int> ToggleFullScreenCommand { get; }

        IMvxCommand EnterFullScreenModeCommand { get; }

        IMvxCommand ExitFullScreenModeCommand { get; }

        IMvxCommand FullScreenModeExitedCommand { get; }

        IMvxCommand SetWaitStateCommand { get; }

        /// <summary>
        /// Settable, as well as being driven by the full-screen commands above.
        /// </summary>
        bool IsInFullScreen { get; set; }

        bool IsInWaitState { get; }

        void Close();

        void WillDeselect();
    }
}
