namespace Dratanor.ConnectionManager.ExternalStorage.Models
{
    /// <summary>
    /// Provides properties and methods for accessing the Remote Desktop Connecion files.
    /// </summary>
    public class RdpFiles : StorageSettings
    {
    }
}
