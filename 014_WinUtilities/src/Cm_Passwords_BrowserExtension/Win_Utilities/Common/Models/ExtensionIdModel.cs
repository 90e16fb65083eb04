/*
 * An extension entry whose Browser setter also fills the BrowserType field.
 */
namespace Dratanor.ConnectionManager.WebPasswords.Common.Models
{
	public class ExtensionIdModel
	{
		private string browser;

		public string Id { get; set; }
		public string Name { get; set; }
		public BrowserTypesEnum BrowserType;
		public string Browser
		{
			get
			{
				return browser;
			}
			set
			{
				browser = value;
				// Parsing is case-sensitive; null or unmatched text yields Unknown, and such
				// entries then pass every browser filter in CreateManifest.
				if (!System.Enum.TryParse(Browser, out BrowserType))
				{
					BrowserType = BrowserTypesEnum.Unknown;
				}
			}
		}
	}
}
