/*
 * Gathers the settings of one RDP connection from an RdpSecret and applies them to an RDP ActiveX
 * client that is held as a late-bound object. SetSettings fills the public properties, and
 * SetClient stores the client, which must happen before any Configure method because they all
 * dereference it. The display and options methods then run, and the connection is finished by
 * either ConfigureProxyConnection or ConfigureDirectConnnection; both end in
 * ConfigureClientConnectionParams. Most property writes go through SetRdpProperty, which turns any
 * failure into a DetailedException naming the property and value. Application settings resolved at
 * construction supply optional overrides such as the timeout, smart card behaviour and performance
 * tuning.
 */
using AxMSTSCLib;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Common.Utils;
using Dratanor.ConnectionManager.SecureStrings;
using Dratanor.ConnectionManager.Wpf.Models;
using Microsoft.Extensions.Logging;
using MSTSCLib;
using MvvmCross;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

#nullable enable
namespace Dratanor.ConnectionManager.Wpf.Utills
{
  internal class RdpSettingsWrapper
  {
    /// <summary>
    /// Used by GetRdpPort when Port is missing, cannot be parsed, or parses to zero.
    /// </summary>
    private const int DefaultRdpPort = 3389;
    private ILogger<RdpSettingsWrapper> log;
    /// <summary>
    /// Declared dynamic, so members such as AdvancedSettings9 are resolved at run time; a member
    /// the client lacks throws inside the setter lambda, where SetRdpProperty catches it.
    /// </summary>
    private dynamic? rdpClient;
    private AppSettings settings;

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern uint GetSystemDirectory(
      [Out] char[]? lpBuffer,
      uint uSize);

    /// <summary>
    /// Both dependencies come from the MvvmCross container; the cast fails if the registered
    /// IAppSettings is not an AppSettings.
    /// </summary>
    public RdpSettingsWrapper()
    {
      ILoggerFactory loggerFactory = Mvx.IoCProvider!.GetSingleton<ILoggerFactory>();
      this.log = loggerFactory.CreateLogger<RdpSettingsWrapper>();
      this.settings = (AppSettings) Mvx.IoCProvider!.Resolve<IAppSettings>();
    }

    public string? Server { get; set; }

    public string? Port { get; set; }

    public bool RedirectDrives { get; set; }

    public string[]? SharedLocalDrives { get; set; }

    public bool RedirectPrinters { get; set; }

    public bool RedirectClipboard { get; set; }

    public bool RunAsAdmin { get; set; }

    public int AudioMode { get; set; }

    public string? UserName { get; set; }

    public string? Domain { get; set; }

    public SecStr? Password { get; set; }

    public DesktopSize DesktopSize { get; set; }

    public int CustomWidth { get; set; }

    public int CustomHeight { get; set; }

    public ColorDepth ColorDepth { get; set; }

    public bool AutoExpand { get; set; }

    public bool UseSshProxy { get; set; }

    public bool RedirectSmartCards { get; set; }

    public bool WebAuthnRedirection { get; set; }

    public string? SshProxyHost { get; set; }

    public int SshProxyPort { get; set; }

    public string? SshProxyUserName { get; set; }

    public SecStr? SshProxyPassword { get; set; }

    public string? SshPublicKeyFingerPrint { get; set; }

    public string? FingerprintMismatch { get; private set; }

    public WindowsShortcutsMode ShortcutsMode { get; set; }

    public bool AudioRecording { get; set; }

    public bool IsRdpProxy { get; set; }

    public string? TargetComputerName { get; set; }

    /// <summary>
    /// Copies a stored secret into the properties; SharedLocalDrives is nulled when local drives
    /// are disabled, which sends ConfigureClientDrivesParams to the plain RedirectDrives flag (then
    /// false).
    /// </summary>
    public void SetSettings(RdpSecret secret)
    {
      this.Domain = secret.Domain;
      this.RunAsAdmin = secret.RunAsAdmin;
      this.Server = ((Secret) secret).ComputerName;
      this.Port = secret.Port;
      this.UserName = secret.UserName;
      this.Password = secret.Password;
      this.DesktopSize = (DesktopSize) secret.DesktopSize;
      this.CustomWidth = secret.CustomWidth;
      this.CustomHeight = secret.CustomHeight;
      this.ColorDepth = (ColorDepth) secret.ColorDepth;
      this.AutoExpand = secret.AutoExpand;
      this.RedirectDrives = secret.IsLocalDrivesEnabled;
      this.SharedLocalDrives = secret.IsLocalDrivesEnabled ? secret.SharedLocalDrives : (string[]) null;
      this.RedirectPrinters = secret.IsLocalPrinterEnabled;
      this.RedirectClipboard = secret.IsLocalClipboardEnabled;
      this.RedirectSmartCards = secret.IsLocalSmartCardsEnabled;
      this.WebAuthnRedirection = secret.IsWebAuthnRedirectionEnabled;
      this.AudioMode = (int) secret.Audio;
      this.ShortcutsMode = (WindowsShortcutsMode) secret.ShortcutsMode;
      this.AudioRecording = secret.IsRecordAudio;
      // The assignment inside the condition records the flag, and the SSH fields are copied only
      // when it is true, so otherwise they keep any earlier values.
      if (this.UseSshProxy = secret.UseSshProxy)
      {
        this.SshProxyHost = secret.SshProxyHost;
        this.SshProxyPort = secret.SshProxyPort;
        this.SshProxyUserName = secret.SshProxyUserName;
        this.SshProxyPassword = secret.SshProxyPassword;
        this.SshPublicKeyFingerPrint = secret.SshPublicKeyFingerPrint;
      }
      this.IsRdpProxy = secret.IsRdpProxy;
      this.TargetComputerName = secret.TargetComputerName;
    }

    public void SetClient(object rdpClient) => this.rdpClient = rdpClient;

    /// <summary>
    /// Custom uses CustomHeight and CustomWidth, FullScreen returns without setting a size, and any
    /// other size takes its dimensions from the DesktopSize extension methods.
    /// </summary>
    public void ConfigureClientDisplayParams()
    {
      if (this.AutoExpand)
        this.SetRdpProperty("SmartSizing", (object) true, (Action) (() => this.rdpClient.AdvancedSettings7.SmartSizing = true));
      if (this.DesktopSize == DesktopSize.Custom)
      {
        this.SetRdpProperty("DesktopHeight", (object) this.CustomHeight, (Action) (() => this.rdpClient.DesktopHeight = this.CustomHeight));
        this.SetRdpProperty("DesktopWidth", (object) this.CustomWidth, (Action) (() => this.rdpClient.DesktopWidth = this.CustomWidth));
      }
      else
      {
        if (this.DesktopSize == DesktopSize.FullScreen)
          return;
        int desktopHeight = this.DesktopSize.GetDesktopHeight();
        int desktopWidth = this.DesktopSize.GetDesktopWidth();
        this.SetRdpProperty("DesktopHeight", (object) desktopHeight, (Action) (() => this.rdpClient.DesktopHeight = desktopHeight));
        this.SetRdpProperty("DesktopWidth", (object) desktopWidth, (Action) (() => this.rdpClient.DesktopWidth = desktopWidth));
      }
    }

    public void ConfigureClientOptions()
    {
      // Drive redirection and colour depth are applied before CreateControl; the remaining options
      // follow it.
      this.ConfigureClientDrivesParams(this.rdpClient);
      int num = (int) this.ColorDepth;
      this.SetRdpProperty(nameof (ColorDepth), (object) num, (Action) (() => this.rdpClient.ColorDepth = num));
      this.rdpClient.CreateControl();
      this.SetRdpProperty("RedirectPrinters", (object) this.RedirectPrinters, (Action) (() => this.rdpClient.AdvancedSettings7.RedirectPrinters = this.RedirectPrinters));
      this.SetRdpProperty("RedirectClipboard", (object) this.RedirectClipboard, (Action) (() => this.rdpClient.AdvancedSettings7.RedirectClipboard = this.RedirectClipboard));
      uint audioMode = (uint) this.AudioMode;
      this.SetRdpProperty("AudioRedirectionMode", (object) audioMode, (Action) (() => this.rdpClient.AdvancedSettings7.AudioRedirectionMode = audioMode));
      ((IMsRdpClientAdvancedSettings7) this.rdpClient.AdvancedSettings).AudioCaptureRedirectionMode = this.AudioRecording;
      ((IMsRdpClientSecuredSettings) this.rdpClient.SecuredSettings2).KeyboardHookMode = this.ShortcutsMode == WindowsShortcutsMode.AllLocal ? 0 : (this.ShortcutsMode == WindowsShortcutsMode.AllRemote ? 1 : 2);
      this.SetRdpProperty("ConnectToAdministerServer", (object) this.RunAsAdmin, (Action) (() => this.rdpClient.AdvancedSettings7.ConnectToAdministerServer = this.RunAsAdmin));
      this.SetRdpProperty("ConnectToServerConsole", (object) this.RunAsAdmin, (Action) (() => this.rdpClient.AdvancedSettings7.ConnectToServerConsole = this.RunAsAdmin));
      this.SetRdpProperty("RedirectSmartCards", (object) this.RedirectSmartCards, (Action) (() => this.rdpClient.AdvancedSettings7.RedirectSmartCards = this.RedirectSmartCards));
      // With smart card redirection on, the gateway credential source is set to 1 and credential
      // sharing to 0.
      if (this.RedirectSmartCards)
      {
        this.SetRdpProperty("GatewayCredsSource", (object) 1U, (Action) (() => this.rdpClient.TransportSettings.GatewayCredsSource = 1U));
        this.SetRdpProperty("GatewayCredSharing", (object) 0U, (Action) (() => this.rdpClient.TransportSettings2.GatewayCredSharing = 0U));
      }
      if (this.WebAuthnRedirection)
      {
        this.log.LogDebug("WebAuthnRedirection setting up for session");
        // The plugin is registered only when webauthn.dll exists in the system directory;
        // otherwise the session continues without it after the first debug message.
        string? systemDllPath = this.GetSystemDllPath("webauthn.dll");
        if (systemDllPath != null)
        {
          this.rdpClient.AdvancedSettings8.PluginDlls = systemDllPath;
          this.log.LogDebug("WebAuthnRedirection enabled for session");
        }
      }
    }

    /// <summary>
    /// Throws InvalidOperationException unless SSH proxying was enabled by SetSettings. The tunnel
    /// targets Server on GetRdpPort, and once Create completes the client is pointed at the
    /// tunnel's local endpoint; the caller receives the tunnel and owns it. Server is passed whole
    /// here, without the host:port split the direct path does.
    /// </summary>
    public async Task<SshProxyTunnel> ConfigureProxyConnection()
    {
      if (!this.UseSshProxy)
        throw new InvalidOperationException();
      SshProxyTunnel tunnel = new SshProxyTunnel()
      {
        SshProxyHost = this.SshProxyHost,
        SshProxyPort = this.SshProxyPort,
        SshProxyUserName = this.SshProxyUserName,
        SshProxyPassword = this.SshProxyPassword,
        SshPublicKeyFingerPrint = this.SshPublicKeyFingerPrint,
        TunnelRemoteHost = this.Server,
        TunnelRemotePort = this.GetRdpPort()
      };
      await tunnel.Create();
      this.ConfigureClientConnectionParams(tunnel.TunnelLocalHost, tunnel.TunnelLocalPort);
      return tunnel;
    }

    /// <summary>
    /// Server must be non-null. "host:3390" yields host and 3390; "host:abc" yields host and
    /// GetRdpPort; a value with no colon or with several colons, such as an IPv6 address, is used
    /// unchanged with GetRdpPort.
    /// </summary>
    public void ConfigureDirectConnnection()
    {
      string target;
      int port;
      string[] strArray = this.Server!.Split(':');
      if (strArray.Length == 2)
      {
        int result;
        port = int.TryParse(strArray[1], out result) ? result : this.GetRdpPort();
        target = strArray[0];
      }
      else
      {
        port = this.GetRdpPort();
        target = this.Server;
      }
      this.ConfigureClientConnectionParams(target, port);
    }

    /// <summary>
    /// Sets the endpoint, credentials, security and tuning options; later steps may overwrite
    /// values written by earlier ones, so the order matters.
    /// </summary>
    private void ConfigureClientConnectionParams(string actualServer, int actualPort)
    {
      this.SetRdpProperty(nameof (Server), (object) actualServer, (Action) (() => this.rdpClient.Server = actualServer));
      this.SetRdpProperty("RDPPort", (object) actualPort, (Action) (() => this.rdpClient.AdvancedSettings7.RDPPort = actualPort));
      string user = this.UserName ?? string.Empty;
      string domain = this.Domain ?? string.Empty;
      IPAddress parsedIp;
      if (!this.IsRdpProxy && !string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(user) && user.IndexOfAny(new char[2]
      {
        '@',
        '\\'
      }) < 0 && Enumerable.Contains<char>((IEnumerable<char>) domain, '.') && !IPAddress.TryParse(domain, out parsedIp))
      {
        user = user + "@" + domain;
        domain = string.Empty;
      }
      this.SetRdpProperty("UserName", user, (Action) (() => this.rdpClient.UserName = user));
      this.SetRdpProperty(nameof (Domain), domain, (Action) (() => this.rdpClient.Domain = domain));
      bool forceUse = false;
      // If smart card redirection is off, the setting is never read and forceUse stays false; a
      // missing key also leaves it false, so the credentials are cleared only when both are true.
      if ((this.RedirectSmartCards && this.settings.GetConfigValue<bool>(GeneralConfigKey.SmartCardForceUse, out forceUse)) & forceUse)
      {
        this.SetRdpProperty("UserName", string.Empty, (Action) (() => this.rdpClient.UserName = string.Empty));
        this.SetRdpProperty("Domain", string.Empty, (Action) (() => this.rdpClient.Domain = string.Empty));
        this.log.LogDebug("SmartCardForceUse: cleared UserName/Domain for in-session smart card logon");
      }
      // Logs the UserName and Domain properties, not the possibly rewritten user and domain values
      // sent to the client.
      this.log.LogDebug("RDP session created: Server - " + actualServer + ", User - " + this.UserName + ", Domain - " + this.Domain);
      // Default level 2; it is replaced at the end if the suppress-warnings setting is present.
      this.SetRdpProperty("AuthenticationLevel", (object) 2U, (Action) (() => this.rdpClient.AdvancedSettings7.AuthenticationLevel = 2U));
      ((IMsTscNonScriptable) this.rdpClient.GetOcx()).ClearTextPassword = new NetworkCredential(string.Empty, this.Password?.GetPlainText()).Password;
      this.SetRdpProperty("EnableCredSspSupport", (object) true, (Action) (() => this.rdpClient.AdvancedSettings9.EnableCredSspSupport = true));
      this.SetRdpProperty("NegotiateSecurityLayer", (object) true, (Action) (() => this.rdpClient.AdvancedSettings9.NegotiateSecurityLayer = true));
      this.SetRdpProperty("ConnectionBarShowMinimizeButton", (object) false, (Action) (() => this.rdpClient.AdvancedSettings7.ConnectionBarShowMinimizeButton = false));
      // Turned off by default here and may be turned back on by the RDPBandwidthDetection setting
      // below.
      this.SetRdpProperty("BandwidthDetection", (object) false, (Action) (() => this.rdpClient.AdvancedSettings9.BandwidthDetection = false));
      int connectionTimeout;
      if (this.settings.GetConfigValue<int>(GeneralConfigKey.ConnectionTimeout, out connectionTimeout))
      {
        // Clamps non-positive configured values, so 0 or -5 becomes 1.
        int timeout = Math.Max(1, connectionTimeout);
        this.SetRdpProperty("overallConnectionTimeout", (object) timeout, (Action) (() => this.rdpClient.AdvancedSettings7.overallConnectionTimeout = timeout));
      }
      // Each of these is optional; an absent key leaves the client's own value.
      this.SetRdpPropertyFromSettings<int>("BitmapPeristence", WindowsConfigKey.RDPBitmapPersistence, (Action<int>) (v => this.rdpClient.AdvancedSettings9.BitmapPeristence = v));
      this.SetRdpPropertyFromSettings<int>("Compress", WindowsConfigKey.RDPCompress, (Action<int>) (v => this.rdpClient.AdvancedSettings9.Compress = v));
      this.SetRdpPropertyFromSettings<uint>("NetworkConnectionType", WindowsConfigKey.RDPNetworkConnectionType, (Action<uint>) (v => this.rdpClient.AdvancedSettings9.NetworkConnectionType = v));
      this.SetRdpPropertyFromSettings<ClientSpec>("ClientProtocolSpec", WindowsConfigKey.RDPClientProtocolSpec, (Action<ClientSpec>) (v => this.rdpClient.AdvancedSettings9.ClientProtocolSpec = v));
      this.SetRdpPropertyFromSettings<int>("PerformanceFlags", WindowsConfigKey.RDPPerformanceFlags, (Action<int>) (v => this.rdpClient.AdvancedSettings9.PerformanceFlags = v));
      this.SetRdpPropertyFromSettings<bool>("BandwidthDetection", WindowsConfigKey.RDPBandwidthDetection, (Action<bool>) (v => this.rdpClient.AdvancedSettings9.BandwidthDetection = v));
      this.SetRdpPropertyFromSettings<int>("AcceleratorPassthrough", WindowsConfigKey.RDPAcceleratorPassthrough, (Action<int>) (v => this.rdpClient.AdvancedSettings9.AcceleratorPassthrough = v));
      bool suppressWarnings;
      // Without the key, the level 2 set earlier stays; true gives 0 and false gives 2.
      if (!this.settings.GetConfigValue<bool>(WindowsConfigKey.RDPSuppressVerificationWarnings, out suppressWarnings))
        return;
      uint authLevel = suppressWarnings ? 0U : 2U;
      this.SetRdpProperty("AuthenticationLevel", (object) authLevel, (Action) (() => this.rdpClient.AdvancedSettings7.AuthenticationLevel = authLevel));
    }

    /// <summary>
    /// TryParse leaves result at 0 on failure, so null, "", "abc" and "0" all give 3389, while
    /// "3390" gives 3390; negative numbers are returned as parsed.
    /// </summary>
    private int GetRdpPort()
    {
      int result;
      int.TryParse(this.Port, out result);
      if (result == 0)
        result = DefaultRdpPort;
      return result;
    }

    /// <summary>
    /// Builds the path from the system directory and returns it only if the file exists; any
    /// exception is logged and null is returned.
    /// </summary>
    private string? GetSystemDllPath(string dllName)
    {
      try
      {
        char[] lpBuffer = new char[260];
        // The returned count is used as the length of the directory text within the 260-char
        // buffer.
        uint systemDirectory = RdpSettingsWrapper.GetSystemDirectory(lpBuffer, (uint) lpBuffer.Length);
        string str = Path.Combine(new string(lpBuffer, 0, (int) systemDirectory), dllName);
        return !File.Exists(str) ? (string) null : str;
      }
      catch (Exception ex)
      {
        this.log.LogDebug("WebAuthnRedirection failed to get path to dll - " + ex.Message);
        return (string) null;
      }
    }

    /// <summary>
    /// With a non-empty SharedLocalDrives list, each drive the client reports is enabled when its
    /// Name contains any list entry as a substring (entry "C:" matches a name containing "C:");
    /// drives are only switched on, never off, and the RedirectDrives flag is not written.
    /// Otherwise the RedirectDrives flag alone decides.
    /// </summary>
    private void ConfigureClientDrivesParams(dynamic rdpClient)
    {
      if (this.SharedLocalDrives != null && Enumerable.Count<string>((IEnumerable<string>) this.SharedLocalDrives) > 0)
      {
        int num = 0;
        while ((long) num < (long) (rdpClient.GetOcx() as IMsRdpClientNonScriptable4)!.DriveCollection.DriveCount)
        {
          IMsRdpDrive driveByIndex = (rdpClient.GetOcx() as IMsRdpClientNonScriptable4)!.DriveCollection.get_DriveByIndex((uint) num);
          foreach (string sharedLocalDrive in this.SharedLocalDrives)
          {
            if (driveByIndex.Name.IndexOf(sharedLocalDrive) > -1)
              driveByIndex.RedirectionState = true;
          }
          ++num;
        }
      }
      else
        rdpClient.AdvancedSettings7.RedirectDrives = this.RedirectDrives;
    }

    /// <summary>
    /// Applies a GeneralConfigKey setting only when it is present; an absent key is a silent no-op.
    /// </summary>
    private void SetRdpPropertyFromSettings<T>(
      string propertyName,
      GeneralConfigKey key,
      Action<T> setter)
    {
      T val;
      if (!this.settings.GetConfigValue<T>(key, out val))
        return;
      this.SetRdpProperty(propertyName, (object) val, (Action) (() => setter(val)));
    }

    /// <summary>
    /// Same as the GeneralConfigKey overload but reads a WindowsConfigKey setting.
    /// </summary>
    private void SetRdpPropertyFromSettings<T>(
      string propertyName,
      WindowsConfigKey key,
      Action<T> setter)
    {
      T val;
      if (!this.settings.GetConfigValue<T>(key, out val))
        return;
      this.SetRdpProperty(propertyName, (object) val, (Action) (() => setter(val)));
    }

    /// <summary>
    /// Runs the setter and replaces any exception with a DetailedException whose message shows the
    /// value's text ("NULL" for null) and the property name; the original exception survives only
    /// as text in Details.
    /// </summary>
    private void SetRdpProperty(string propertyName, object? value, Action setter)
    {
      try
      {
        setter();
      }
      catch (Exception ex)
      {
        string str = "NULL";
        if (value != null)
          str = value.ToString();
        throw new DetailedException()
        {
          Title = "RDP configuration error",
          Message = ("Can not set value '" + str + "' to property '" + propertyName + "'"),
          Details = ex.ToString()
        };
      }
    }
  }
}
