/*
 * Builds an AutoMapper profile that turns MstscLauncherArguments into an RdpSecret. Explicit
 * member maps copy credentials, host and port, device redirection, desktop size and SSH proxy
 * fields, turning both passwords into secure strings with ToSecStr; every other destination member
 * is ignored. After member mapping, AfterMap fills audio, color depth, shortcut and drive options
 * from user settings resolved through the MvvmCross IoC container, and sets WebAuthn redirection
 * from the argument or app config. IUserSettingsProvider and IAppSettings must therefore be
 * registered as singletons before any map is run.
 */
using AutoMapper;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.SecretServer.Models.SoapService;
using Dratanor.ConnectionManager.SecureStrings;
using MvvmCross;

namespace Dratanor.ConnectionManager.SecretServer.Converters;

internal class RdpSecretProfile : Profile
{
    public RdpSecretProfile()
    {
        // RunAsAdmin uses bool.Parse, so an Admin value other than "true" or "false" in any letter
        // case throws FormatException, and a null value throws ArgumentNullException. IsRdpProxy
        // is true only when CredentialProxyType equals GatewayKeyword.
        CreateMap<MstscLauncherArguments, RdpSecret>()
            .ForMember(target => target.UserName, opt => opt.MapFrom(src => src.Username))
            .ForMember(target => target.Domain, opt => opt.MapFrom(src => src.Domain))
            .ForMember(target => target.Password, opt => opt.MapFrom(src => src.Password.ToSecStr()))
            .ForMember(target => target.ComputerName, opt => opt.MapFrom(src => src.GetHost()))
            .ForMember(target => target.Port, opt => opt.MapFrom(src => src.GetPort()))
            .ForMember(target => target.IsLocalSmartCardsEnabled, opt => opt.MapFrom(src => src.SmartCard))
            .ForMember(target => target.IsLocalClipboardEnabled, opt => opt.MapFrom(src => src.Clipboard))
            .ForMember(target => target.IsLocalPrinterEnabled, opt => opt.MapFrom(src => src.Print))
            .ForMember(target => target.DesktopSize, opt => opt.MapFrom(src => GetDesktopSize(src)))
            .ForMember(target => target.CustomHeight, opt => opt.MapFrom(src => src.DesktopHeight))
            .ForMember(target => target.CustomWidth, opt => opt.MapFrom(src => src.DesktopWidth))
            .ForMember(target => target.UseSshProxy, opt => opt.MapFrom(src => src.UseSshProxy))
            .ForMember(target => target.SshProxyHost, opt => opt.MapFrom(src => src.SshProxyHost))
            .ForMember(target => target.SshProxyPort, opt => opt.MapFrom(src => src.SshProxyPort))
            .ForMember(target => target.SshProxyUserName, opt => opt.MapFrom(src => src.SshProxyUserName))
            .ForMember(target => target.SshProxyPassword, opt => opt.MapFrom(src => src.SshProxyPassword.ToSecStr()))
            .ForMember(target => target.RunAsAdmin, opt => opt.MapFrom(src => bool.Parse(src.Admin)))
            .ForMember(target => target.SshPublicKeyFingerPrint, opt => opt.MapFrom(src => src.FingerprintSHA1String))
            .ForMember(target => target.TargetComputerName, opt => opt.MapFrom(src => GetTargetComputerName(src)))
            .ForMember(target => target.IsRdpProxy, opt => opt.MapFrom(src => !string.IsNullOrEmpty(src.CredentialProxyType) && src.CredentialProxyType == LauncherArgumentsConstants.GatewayKeyword))
            .AfterMap((s, d) => GetDefaultsFromUserSettings(s, d))
            .ForAllOtherMembers(m => m.Ignore());
    }

    /// <summary>
    /// Yields Host only when Host is not blank and CredentialProxyType equals GatewayKeyword. For
    /// example, Host "srv01" with the gateway keyword gives "srv01", while the same host with no
    /// proxy type gives an empty string.
    /// </summary>
    private string GetTargetComputerName(MstscLauncherArguments launcherArguments)
    {
        var targetComputerName = string.Empty;
        if (!string.IsNullOrWhiteSpace(launcherArguments.Host))
        {
            if (!string.IsNullOrEmpty(launcherArguments.CredentialProxyType))
            {
                if (launcherArguments.CredentialProxyType == LauncherArgumentsConstants.GatewayKeyword)
                {
                    targetComputerName = launcherArguments.Host;
                }
            }
        }

        return targetComputerName;
    }

    /// <summary>
    /// ScreenMode true with 1920 by 1080 yields Custom; a width or height of 0 falls back to the
    /// user's saved DesktopSize. CustomWidth and CustomHeight are mapped either way.
    /// </summary>
    private DesktopSize GetDesktopSize(MstscLauncherArguments launcherArguments)
    {
        // Check for custom width and height and calculate the workComputerDesktopWidth and workComputerDesktopHeight
        // if its > 0 Set the user setting to selected Custom Size
        if (launcherArguments.ScreenMode && launcherArguments.DesktopWidth > 0 && launcherArguments.DesktopHeight > 0)
            return DesktopSize.Custom;

        // Resolved on every map call, so a changed user setting takes effect on the next mapping.
        var userSettingsProvider = Mvx.IoCProvider!.GetSingleton<IUserSettingsProvider>();
        return userSettingsProvider.UserSettings.RdpSettings.DesktopSize;
    }

    private void GetDefaultsFromUserSettings(MstscLauncherArguments launcherArguments, RdpSecret secret)
    {
        var generalSettings = Mvx.IoCProvider!.GetSingleton<IUserSettingsProvider>().UserSettings;
        secret.Audio = generalSettings.RdpSettings.Audio;
        secret.ColorDepth = generalSettings.RdpSettings.ColorDepth;
        // AfterMap runs after the member maps, so DesktopSize is already set here; a Custom size
        // always turns AutoExpand off.
        secret.AutoExpand = secret.DesktopSize != DesktopSize.Custom && generalSettings.RdpSettings.AutoExpand;
        secret.ShortcutsMode = generalSettings.RdpSettings.ShortcutsMode;
        secret.RemapMacShortcutsToWindows = generalSettings.RdpSettings.RemapMacShortcutsToWindows;
        secret.SharedLocalDrives = generalSettings.RdpSettings.SharedLocalDrives;
        // Local drives are shared only when both the launcher's Drive flag and the user setting
        // are true.
        secret.IsLocalDrivesEnabled = launcherArguments.Drive && generalSettings.RdpSettings.IsLocalDrivesEnabled;
        
        var appSettings = Mvx.IoCProvider!.GetSingleton<IAppSettings>();
        // Beginning Server setting since launcher doesn't have an option to enable/disable Web Authn Redirection Flag
        // Default to false
        secret.IsWebAuthnRedirectionEnabled = launcherArguments.WebAuthn ??
                                              appSettings.GetConfigValue(GeneralConfigKey.ExcludeWebAuthNRedirectionFlag, false) ==
                                              "True";
    }
}
