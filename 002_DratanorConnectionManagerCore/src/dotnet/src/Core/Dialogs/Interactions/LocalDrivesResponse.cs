/*
 * Has the same shape as LocalDrivesRequest, plus the inherited Result; Drives stays null unless
 * assigned.
 */
#nullable enable

using System.Collections.Generic;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class LocalDrivesResponse : DialogResultResponse
    {
        public bool ShareDrives { get; set; }
        public List<string>? Drives { get; set; }
    }
}
