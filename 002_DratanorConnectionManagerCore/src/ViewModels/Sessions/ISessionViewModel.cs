/*
 * Extends the tab contract with session data: an id, creation time, secret, source secret and an
 * optional proxy site. It adds async close, pause, resume and recreate operations, and commands
 * that report a connection error, success or loss.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    using System;
    using System.Threading.Tasks;
    using Dratanor.ConnectionManager.Common.Models;
    using Dratanor.ConnectionManager.Common.Models.Groups;
    using MvvmCross.Commands;

    public interface ISessionViewModel : ITabViewModel
    {
        string SessionId { get; }

        int? ProxySiteId { get; set; }

        bool IsReconnecting { get; set; }

        DateTime CreatedOn { get; }

        Secret Secret { get; }

        Secret SourceSecret { get; set; }

        object ScreenShot { get; }

        Task CloseSession();

        Task PauseSession();

        Task ResumeSession();

        Task RecreateSession();

        /// <summary>
        /// Redeclares Text with only a getter, which hides the ITabViewModel member of the same
        /// name.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Redeclares Group with a setter, whereas ITabViewModel exposes it as read-only.
        /// </summary>
        SecretGroup Group { get; set; }

        IMvxCommand<string> ConnectionErrorCommand { get; }

        IMvxCommand ConnectionSuccededCommand { get; }

        IMvxCommand ConnectionLostCommand { get; }

        bool RemovedFromView { get; set; }

        void LockSession(bool locked);

        bool NeedSessionToClose();
    }
}
