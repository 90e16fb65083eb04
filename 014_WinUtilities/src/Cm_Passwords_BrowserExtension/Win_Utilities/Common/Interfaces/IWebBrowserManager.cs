/*
 * Contract for bringing a browser of the given type to the foreground.
 */
namespace Dratanor.ConnectionManager.WebPasswords.Common.Interfaces
{
	public interface IWebBrowserManager
	{
		void SetForegroundBrowser(BrowserTypesEnum browser);
	}
}
