/*
 * Dialog result returning RDP secrets, both as a list and as one secret.
 */
using Dratanor.ConnectionManager.Common.Models;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class RdpSecretResponse : DialogResultResponse
{
    public List<RdpSecret> Secrets { get; set; }

    public RdpSecret Secret { get; set; }
}
