/*
 * Asynchronously handles unhandled exceptions and fatal errors, and shows error messages to the
 * user.
 */
using System;
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Core.Managers
{
    public interface IErrorProcessingManager
    {
        Task ProcessUnhandledException(Exception ex);

        Task ProcessFatalError(string message);

        Task ShowErrorMessageToUser(string message);
    }
}
