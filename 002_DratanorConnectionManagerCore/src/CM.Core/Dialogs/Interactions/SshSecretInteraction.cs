/*
 * Response for an SSH secret dialog, adding a list of secrets and one secret to the dialog result
 * fields.
 */
using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
	public class SshSecretResponse : DialogResultResponse
	{
		public SshSecretResponse() { }

		public List<SshSecret> Secrets { get; set; }
		public SshSecret Secret { get; set; }
	}
}
