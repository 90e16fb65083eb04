namespace Dratanor.ConnectionManager.Wpf.Utills
{
    /// <summary>Window messages TabWindow handles and sends while a tab window is dragged.</summary>
    internal static class NativeMethods
    {
        public const uint WM_NCLBUTTONDOWN = 0x00A1;
        public const int HT_CAPTION = 0x2;
        public const int WM_ENTERSIZEMOVE = 0x0231;
        public const int WM_EXITSIZEMOVE = 0x0232;
    }
}
