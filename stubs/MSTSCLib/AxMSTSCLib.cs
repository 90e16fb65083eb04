// Stand-in for AxMSTSCLib, the WinForms ActiveX wrappers of the Windows RDP client control (mstscax.dll).
// A plain host: it keeps the settings 010 writes, and Connect/RequestClose raise the events the real
// control raises, so the code around it can run; it draws no remote desktop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public class AxMsRdpClient9NotSafeForScripting : AxMsRdpClientHost
    {
        public AxMsRdpClient9NotSafeForScripting() : base("8b918b82-7985-4c24-89df-c33ad2bbfbcd")
        {
        }
    }

    public class AxMsRdpClient11NotSafeForScripting : AxMsRdpClientHost
    {
        public AxMsRdpClient11NotSafeForScripting() : base("1df7c823-b2d4-4b54-975a-f2ac5d7cf8b8")
        {
        }
    }

    /// <summary>
    /// What both client wrappers share: the members 010 reaches through its <c>dynamic</c> client.
    /// </summary>
    public abstract class AxMsRdpClientHost : AxHost
    {
        private readonly RdpClientOcx ocx = new RdpClientOcx();

        protected AxMsRdpClientHost(string clsid) : base(clsid)
        {
        }

        public event EventHandler OnConnected;
        public event EventHandler OnLoginComplete;
        public event EventHandler OnAutoReconnected;
        public event EventHandler OnAuthenticationWarningDisplayed;
        public event EventHandler OnAuthenticationWarningDismissed;
        public event EventHandler OnLeaveFullScreenMode;
        public event IMsTscAxEvents_OnConfirmCloseEventHandler OnConfirmClose;
        public event IMsTscAxEvents_OnAutoReconnectingEventHandler OnAutoReconnecting;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        public event IMsTscAxEvents_OnUserNameAcquiredEventHandler OnUserNameAcquired;
        public event IMsTscAxEvents_OnFatalErrorEventHandler OnFatalError;

        public string Server { get; set; }
        public string UserName { get; set; }
        public string Domain { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public int ColorDepth { get; set; }
        public short Connected { get; private set; }
        public int ExtendedDisconnectReason { get; private set; }

        private bool fullScreen;

        public bool FullScreen
        {
            get => fullScreen;
            set
            {
                var left = fullScreen && !value;
                fullScreen = value;
                if (left)
                    OnLeaveFullScreenMode?.Invoke(this, EventArgs.Empty);
            }
        }

        public RdpAdvancedSettings AdvancedSettings => AdvancedSettings9;
        public RdpAdvancedSettings AdvancedSettings7 => AdvancedSettings9;
        public RdpAdvancedSettings AdvancedSettings8 => AdvancedSettings9;
        public RdpAdvancedSettings AdvancedSettings9 { get; } = new RdpAdvancedSettings();
        public RdpSecuredSettings SecuredSettings2 { get; } = new RdpSecuredSettings();
        public RdpTransportSettings TransportSettings => TransportSettings2;
        public RdpTransportSettings TransportSettings2 { get; } = new RdpTransportSettings();

        public new object GetOcx() => ocx;

        public void Connect()
        {
            Connected = 1;
            OnConnected?.Invoke(this, EventArgs.Empty);
            OnUserNameAcquired?.Invoke(this, new IMsTscAxEvents_OnUserNameAcquiredEvent(UserName));
            OnLoginComplete?.Invoke(this, EventArgs.Empty);
        }

        public ControlCloseStatus RequestClose()
        {
            var args = new IMsTscAxEvents_OnConfirmCloseEvent(true);
            if (Connected == 1)
                OnConfirmClose?.Invoke(this, args);
            if (!args.pfAllowClose)
                return ControlCloseStatus.controlCloseWaitForEvents;

            Connected = 0;
            OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(1));
            return ControlCloseStatus.controlCloseCanProceed;
        }

        public void SyncSessionDisplaySettings()
        {
        }

        public void UpdateSessionDisplaySettings(uint desktopWidth, uint desktopHeight, uint physicalWidth,
            uint physicalHeight, uint orientation, uint desktopScaleFactor, uint deviceScaleFactor)
        {
            DesktopWidth = (int)desktopWidth;
            DesktopHeight = (int)desktopHeight;
        }

        public string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason)
        {
            return $"Disconnected (reason {disconnectReason}, extended reason {extendedDisconnectReason})";
        }
    }

    public class RdpAdvancedSettings : IMsRdpClientAdvancedSettings7
    {
        public bool AudioCaptureRedirectionMode { get; set; }
        public int AudioRedirectionMode { get; set; }
        public uint AuthenticationLevel { get; set; }
        public bool ConnectToAdministerServer { get; set; }
        public bool ConnectToServerConsole { get; set; }
        public bool ConnectionBarShowMinimizeButton { get; set; }
        public int RDPPort { get; set; } = 3389;
        public bool RedirectClipboard { get; set; }
        public bool RedirectDrives { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectSmartCards { get; set; }
        public bool SmartSizing { get; set; }
        public int overallConnectionTimeout { get; set; }
        public string PluginDlls { get; set; }
        public bool AcceleratorPassthrough { get; set; }
        public uint BandwidthDetection { get; set; }
        public int BitmapPeristence { get; set; }
        public ClientSpec ClientProtocolSpec { get; set; }
        public int Compress { get; set; }
        public bool EnableCredSspSupport { get; set; }
        public bool NegotiateSecurityLayer { get; set; }
        public uint NetworkConnectionType { get; set; }
        public int PerformanceFlags { get; set; }
    }

    public class RdpSecuredSettings : IMsRdpClientSecuredSettings
    {
        public int KeyboardHookMode { get; set; }
    }

    public class RdpTransportSettings
    {
        public uint GatewayCredsSource { get; set; }
        public uint GatewayCredSharing { get; set; }
    }

    /// <summary>
    /// The control's inner object (<c>GetOcx()</c>), with the non-scriptable interfaces 010 casts it to.
    /// </summary>
    public class RdpClientOcx : IMsTscNonScriptable, IMsRdpClientNonScriptable3, IMsRdpClientNonScriptable4,
        IMsRdpExtendedSettings
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public string ClearTextPassword { private get; set; }
        public string ConnectionBarText { get; set; }
        public IMsRdpDriveCollection DriveCollection { get; } = new RdpDriveCollection();

        public void set_Property(string bstrPropertyName, ref object pValue)
        {
            properties[bstrPropertyName] = pValue;
        }
    }

    public class RdpDriveCollection : IMsRdpDriveCollection
    {
        private readonly List<RdpDrive> drives = DriveInfo.GetDrives().Select(d => new RdpDrive(d.Name)).ToList();

        public uint DriveCount => (uint)drives.Count;

        public IMsRdpDrive get_DriveByIndex(uint index) => drives[(int)index];
    }

    public class RdpDrive : IMsRdpDrive
    {
        public RdpDrive(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool RedirectionState { get; set; }
    }
}
