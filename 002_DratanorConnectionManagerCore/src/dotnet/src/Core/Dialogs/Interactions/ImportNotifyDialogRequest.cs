/*
 * Holds success and failure counts plus two nullable paths.
 */
#nullable enable
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class ImportNotifyDialogRequest
    {
        /// <summary>
        /// The explicit 0 matches the int default, so both counts start at zero either way.
        /// </summary>
        public int SuccessCount { get; set; } = 0;

        public int FailedCount { get; set; } = 0;

        public string? PathToDefaults { get; set; }

        public string? PathToFailed { get; set; }
    }
}
