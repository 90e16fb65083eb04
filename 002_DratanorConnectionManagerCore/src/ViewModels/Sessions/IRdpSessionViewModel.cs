/*
 * Joins the session, interaction and MvvmCross view-model contracts for a session that exposes an
 * RdpSecret.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    using Dratanor.ConnectionManager.Common.Models;
    using MvvmCross.ViewModels;

    public interface IRdpSessionViewModel : ISessionViewModel, ISessionInteractions, IMvxViewModel
    {
        RdpSecret RdpSecret { get; }
    }
}
