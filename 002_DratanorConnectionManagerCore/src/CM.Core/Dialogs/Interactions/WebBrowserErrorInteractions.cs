/*
 * Plain data holders for a web browser error dialog: the request bundles text, an icon, a link and
 * arguments, and the response returns two flags.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
	public class WebBrowserErrorRequest
	{
		/// <summary>
		/// Every parameter is optional; the icon defaults to Information and the rest default to
		/// null.
		/// </summary>
		public WebBrowserErrorRequest(string title = null, string argument = null, string message = null, string info = null,
			NotifyDialogIcon icon = NotifyDialogIcon.Information, string link = null, string linkText = null)
		{
			Info = info;
			Title = title;
			Icon = icon;
			Message = message;
			Link = link;
			LinkText = linkText;
			Argument = argument;
		}

		public NotifyDialogIcon Icon { get; set; }
		/// <summary>
		/// The constructor does not set Tag, so it stays null unless assigned.
		/// </summary>
		public string Tag { get; set; }
		public string Info { get; set; }
		public string Link { get; set; }
		public string LinkText { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public string Argument { get; set; }
		/// <summary>
		/// The constructor sets only Argument, so this stays null unless assigned.
		/// </summary>
		public string AnotherArgument { get; set; }
	}

	public class WebBrowserErrorResponse
	{
		public WebBrowserErrorResponse() { }

		public bool DoNoShowAgain { get; set; }

		public bool Continue { get; set; }
	}

}
