/*
 * Result of choosing how the application runs: the mode, a storage data format, a data folder and
 * a copy flag.
 */
using Dratanor.ConnectionManager.Common.Constants;

namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions;

public class SelectApplicationModeResponse : DialogResultResponse
{
    public ApplicationMode ApplicationMode { get; set; }

    public DataFormatType StorageMode { get; set; }

    public string DataFolder { get; set; }

    public bool Copy { get; set; }
}
