namespace Dratanor.ConnectionManager.ExternalStorage.Converters
{
    /// <summary>
    /// Display names of the imported RDP settings, as the import reports show them.
    /// </summary>
    internal static class CommonResources
    {
        public const string RdpSecret_Desktop_size = "Desktop size";
        public const string RdpSecret_Admin_mode = "Admin mode";
        public const string RdpSecret_Redirect_clipboard = "Redirect clipboard";
        public const string RdpSecret_Redirect_drives = "Redirect drives";
        public const string RdpSecret_Redirect_printers = "Redirect printers";
        public const string RdpSecret_Redirect_smart_cards = "Redirect smart cards";
    }

    /// <summary>
    /// Messages of the import reports: {0} is the setting, {1} its value.
    /// </summary>
    internal static class SecretsResources
    {
        public const string Unknow_secret_type = "Unknown secret type '{0}'";
        public const string Unknow_value_of_property_for_secret = "{0}: wrong value '{1}'";
        public const string Default_value_of_property_for_secret = "{0} = {1}";
        public const string Default_value_without_spaces_of_property_for_secret = "{0} = \"{1}\"";
    }
}
