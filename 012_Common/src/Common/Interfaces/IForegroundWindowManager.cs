/*
 * Contract for bringing the application's main window to the foreground.
 */
namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public interface IForegroundWindowManager
    {
        void SetForegroundMainWindow();
    }
}
