namespace Dratanor.ConnectionManager.Common.Constants
{
    public enum ImportFileType
    {
        Undefined,
        Csv,
        Json,
        Rdp,
        Rdcman,
        RdcProject,
        Keepass,
        Wpm,
        Cem,
        DevCsv,
        LegacyDevCsv,
        DevRdp,
        Devolutions,
        DevolutionsRemoteDesktopManagerConnectionsFile,
        RoboForm,
        OneSecret,
        LastPass,
        BitWarden,
        Chrome,
        Firefox
    }

    public enum DataFormatType
    {
        None,
        Unknown,
        Legacy,
        EncryptedJson,
        UnencryptedJson,
        Json,
        Binary
    }
}
