/*
 * SSH session view model that exposes its SshSecret and runs input asynchronously, either as
 * arrays of command text or as single console keys.
 */
namespace Dratanor.ConnectionManager.Core.ViewModels.Sessions
{
    using System;
    using System.Threading.Tasks;
    using Dratanor.ConnectionManager.Common.Models;
    using MvvmCross.ViewModels;

    public interface ISshSessionViewModel : ISessionViewModel, ISessionInteractions, IMvxViewModel
    {
        SshSecret SshSecret { get; }

        Task ExecuteCommand(string[] commandText);

        Task ExecuteConsoleKeyCommand(ConsoleKey key);
    }
}
