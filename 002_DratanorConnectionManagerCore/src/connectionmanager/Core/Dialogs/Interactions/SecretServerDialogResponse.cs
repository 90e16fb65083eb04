/*
 * Dialog result returning a secret server repository; the connect response extends it.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SecretServerDialogResponse : DialogResultResponse
{
    public SecretServerRepository Repository { get; set; }
}
