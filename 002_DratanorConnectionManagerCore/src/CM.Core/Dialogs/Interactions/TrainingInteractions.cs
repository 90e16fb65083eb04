/*
 * Plain data holders for a training dialog: the request carries a title, message, tip text and
 * link, and the response carries one flag.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
	public class TrainingRequest
	{
		public TrainingRequest(string title = null, string message = null, string tiptext = null, string link = null)
		{
			TipText = tiptext;
			Title = title;
			Message = message;
			Link = link; 
		}
		/// <summary>
		/// The constructor does not set Tag, so callers assign it separately.
		/// </summary>
		public string Tag { get; set; }
		public string TipText { get; set; }
		public string Link { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
	}
	public class TrainingResponse
	{
		public TrainingResponse() { }

		public bool DoNoShowAgain { get; set; }
	}
}
