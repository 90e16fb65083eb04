namespace Dratanor.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    /// Provides properties and methods for accessing the Remote Desktop Connecion Manager files (*.rdg).
    /// Remote Desktop Connecion Manager files are a regular XML files.
    /// </summary>
    public class RdcManFile : StorageSettings
    {
    }
}
