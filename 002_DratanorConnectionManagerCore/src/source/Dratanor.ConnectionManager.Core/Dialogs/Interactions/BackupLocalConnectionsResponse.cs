/*
 * Holds a backup dialog's result: the skip-backup choice, the password export flag and the chosen
 * backup file path.
 */
namespace Dratanor.ConnectionManager.Core.Dialogs.Interactions
{
    public class BackupLocalConnectionsResponse : DialogResultResponse
    {
        #region Public Properties

        public bool ContinueWithoutBackup { get; set; }

        public bool IsExportPasswords { get; set; }

        public string BackupFile { get; set; }

        #endregion
    }
}
