/*
 * Contract that shows a web browser error dialog with a link and returns a WebBrowserErrorResult.
 */
using System.Threading.Tasks;

namespace Dratanor.ConnectionManager.Common.Interfaces
{
    public interface ILauncherDialogsProvider
    {
        Task<WebBrowserErrorResult> ShowWebBrowserErrorDialog(string title, string body, string link, string linktext);
    }
}
