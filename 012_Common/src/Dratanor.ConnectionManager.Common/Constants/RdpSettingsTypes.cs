namespace Dratanor.ConnectionManager.Common.Constants
{
    /// <summary>
    /// Remote desktop size; fixed resolutions are named Size{width}x{height} (see DesktopSizeExtensions).
    /// </summary>
    public enum DesktopSize
    {
        FullScreen,
        ClientArea,
        Responsive,
        Custom,
        Size640x480,
        Size800x600,
        Size1024x768,
        Size1152x864,
        Size1280x720,
        Size1280x768,
        Size1280x800,
        Size1280x1024,
        Size1360x768,
        Size1366x768,
        Size1400x1050,
        Size1440x900,
        Size1600x900,
        Size1600x1200,
        Size1680x1050,
        Size1920x1080,
        Size1920x1200,
        Size2560x1440,
        Size2560x1600,
        Size3840x2160
    }

    /// <summary>
    /// Colour depth in bits per pixel.
    /// </summary>
    public enum ColorDepth
    {
        Colors256 = 8,
        High15 = 15,
        High16 = 16,
        True24 = 24,
        Deep = 32
    }

    public enum AudioResources
    {
        PlayOnLocal = 0,
        PlayOnRemote = 1,
        DoNotPlay = 2
    }

    public enum WindowsShortcutsMode
    {
        AllLocal,
        AllRemote,
        FullScreenOnly
    }
}
