/*
 * Hosts an RDP ActiveX client inside a WPF control and runs its lifecycle. CreateClient builds the
 * native client and wires its events. Connect applies connection, display and clipboard settings,
 * then calls the native Connect. DestroyClient asks the client to close and then tears the host
 * down. Native events drive the rest: OnConnected updates the layout and starts clipboard sync,
 * OnDisconnected raises an error, lost or sign-out event depending on whether login had completed,
 * and OnLeaveFullScreenMode restores the windowed size. The closeFlag field (set only by
 * DestroyClient) and rdpClientRequestClose stop screenshot capture, focus and fullscreen work once
 * shutdown begins, and a 200 ms timer drives one-way clipboard copying through cached COM vtable
 * delegates.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Markup;
using AxHost = System.Windows.Forms.AxHost;
using System.Windows.Threading;
using AxMSTSCLib;
using MSTSCLib;
using Dratanor.ConnectionManager.Common;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.Common.Exceptions;
using Dratanor.ConnectionManager.Common.Interfaces;
using Dratanor.ConnectionManager.Common.Models;
using Dratanor.ConnectionManager.Wpf.WinForms;
using Dratanor.ConnectionManager.Core.Localization;
using Dratanor.ConnectionManager.Core.Managers;
using Dratanor.ConnectionManager.Core.ViewModels.Sessions;
using Dratanor.ConnectionManager.Core.ViewModels.SecretServer;
using Dratanor.ConnectionManager.Wpf.Converters;
using Dratanor.ConnectionManager.Wpf.CoreGui.Bases;
using Dratanor.ConnectionManager.Wpf.Extensions;
using log4net;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using DockPanel = System.Windows.Controls.DockPanel;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Microsoft.Extensions.Logging;
using MvvmCross;
using Dratanor.ConnectionManager.Wpf.Utills;

namespace Dratanor.ConnectionManager.Wpf.UserControls
{
    /// <summary>
    /// Interaction logic for RdpControl.xaml
    /// </summary>
    public partial class RdpControl
    {
        #region ConnectionStatusEnum
        /// <summary>
        /// Mirrors the numeric states returned by the native client's Connected property;
        /// IsConnected and IsConnecting cast that property to this enum, so the values must match
        /// what the client reports.
        /// </summary>
        public enum ConnectionStatusEnum : short
        {
            Disconnected = 0,
            Connected = 1,
            Connecting = 2
        }

        /// <summary>
        /// Numeric disconnect codes compared against e.discReason in RdpClient_OnDisconnected. That
        /// handler branches on only a few of these members; any other code falls into its default
        /// branches.
        /// </summary>
        public enum DisconnectReason
        {
            // Summary:
            //     Forcible disconnection occurred.
            SocketClosed = 2308,
            /// <summary>Remote by server.</summary>
            ByServer = 3,
            ClientDecompressionError = 0xc08,
            /// <summary>Connection timed out.</summary>
            ConnectionTimedOut = 0x108,

            /// <summary>Client ended licensing protocol.</summary>
            ClientEndedLicensingProtocol = 0x107,
            DecryptionError = 0xc06,
            DNSLookupFailed = 0x104,
            DNSLookupFailed2 = 0x508,
            EncryptionError = 0xb06,
            GetHostByNameFailed = 0x604,
            HostNotFound = 0x208,
            InternalError = 0x408,
            InternalSecurityError = 0x906,
            InternalSecurityError2 = 2566,
            InvalidEncryption = 0x506,
            InvalidIP = 0x804,
            InvalidServerSecurityInfo = 0x606,
            InvalidSecurityData = 0x406,
            InvalidIPAddr = 0x308,
            LicensingFailed = 0x808,
            LicensingTimeout = 0x908,
            LocalNotError = 1,
            NoInfo = 0,
            OutOfMemory = 262,
            OutOfMemory2 = 0x206,
            OutOfMemory3 = 0x306,
            RemoteByUser = 2,
            ServerCertificateUnpackErr = 0x706,
            SocketConnectFailed = 0x204,
            SocketRecvFailed = 0x404,
            TimeoutOccurred = 0x704,
            TimerError = 0x608,
            WinsockSendFailed = 0x304,

            // Summary:
            //     Account disabled.
            DISABLED = 0xb07,
            // Summary:
            //     Account expired.
            EXPIRED = 0xe07,
            // Summary:
            //     Account locked out.
            LOCKED_OUT = 0xd07,
            // Summary:
            //     Logon Restriction.
            RESTRICTION = 0xc07,
            // Summary:
            //     Authentication failure - authenticating to authority.
            IRED = 0x1b07,
            // Summary:
            //     LogonType restriction.
            ON_POLICY = 0x1607,
            // Summary:
            //     NLA is required by the server.
            ED_REQUIRED_BY_SERVER = 0x2107,
            // Summary:
            //     Authentication failure.
            ILURE = 0x807,
            // Summary:
            //     Authentication failure - authenticating to authority.
            NTICATING_AUTHORITY = 0x1807,
            // Summary:
            //     Remote PC does not support the requested NLA protocol.
            USER = 0xa07,
            // Summary:
            //     Account expired.
            _EXPIRED = 0xf07,
            // Summary:
            //     Account must change password.
            _MUST_CHANGE = 0x1207,
            // Summary:
            //     Logon Type restriction.
            TLM_ONLY = 0x1707,

            // Summary:
            //     Smart card blocked.
            D_CARD_BLOCKED = 0x2207,
            // Summary:
            //     Smart card reader did not recognize PIN.
            D_WRONG_PIN = 0x1c07,
            // Summary:
            //     Connection was canceled.
            ConnectionCanceled = 0x1f07
        }
        #endregion

        /// <summary>
        /// Well-known TCP port on which RDP servers listen.
        /// </summary>
        private const int DefaultRdpPort = 3389;

        /// <summary>
        /// Standard GDI raster operation that copies source pixels unchanged. It is OR-ed with
        /// CAPTUREBLT in the BitBlt call of GetScreenshotFromActivexWindow.
        /// </summary>
        private const int SRCCOPY = 0x00CC0020;

        /// <summary>
        /// GDI flag that makes BitBlt also capture layered windows drawn over the source window.
        /// </summary>
        private const int CAPTUREBLT = 0x40000000;

        /// <summary>
        /// Holds either the client 11 or the client 9 ActiveX wrapper. It is typed dynamic so the
        /// same property and method calls reach whichever wrapper was created. It is null before
        /// CreateClient and after CleanResources, which is why many members null-check it.
        /// </summary>
        private dynamic rdpClient = null;

        /// <summary>
        /// Chooses which concrete wrapper type the event code casts to. Manual one-way clipboard
        /// sync is only started when this is true.
        /// </summary>
        private bool isClient11;

        /// <summary>
        /// Is 0 while the client is live and 1 once DestroyClient has run; it never goes back to 0.
        /// Readers use CompareExchange(ref closeFlag, 0, 0) as an atomic read: it swaps only when
        /// the value is already 0, so it never changes anything.
        /// </summary>
        private int closeFlag = 0;

        /// <summary>
        /// Set by OnLoginComplete and never cleared. RdpClient_OnDisconnected uses it to tell a
        /// failed connection attempt from the end of an established session.
        /// </summary>
        private bool isLoginCompleted = false;

        private ILogger<RdpControl> log;

        private readonly IAppWaitStateManager waitStateManager;

        private readonly ILocalization localization;

        private readonly ISessionManager sessionManager;

        /// <summary>
        /// Handle of the client's inner window in windowed mode. GetScreenshotFromActivexWindow
        /// searches for it again on every call, and Button_Click reuses the last value found.
        /// </summary>
        private IntPtr rdpWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Handle of the fullscreen output window. It is looked up only while it is zero, and
        /// RdpClient_OnLeaveFullScreenMode resets it so the next fullscreen session searches
        /// afresh.
        /// </summary>
        private IntPtr rdpFullScreenWindowHandle = IntPtr.Zero;

        /// <summary>
        /// Last queued focus request. FocusClient checks it so that at most one focus operation
        /// waits in the dispatcher queue at a time.
        /// </summary>
        private DispatcherOperation clientFocusOperation;

        /// <summary>
        /// Exists only while an automatic reconnect is in progress. It is created in
        /// OnAutoReconnecting and completed and cleared in OnAutoReconnected, so the DPI handler
        /// can wait for the reconnect to finish.
        /// </summary>
        private TaskCompletionSource<bool> reconnectCompleted;
        /// <summary>
        /// PixelsPerDip value last applied to the hosted control. It starts at 0, so the first DPI
        /// change with a real value is always applied.
        /// </summary>
        private double currentPixelsPerDpi = 0f;

        /// <summary>
        /// Tunnel created by Settings.ConfigureProxyConnection when an SSH proxy is used;
        /// CleanResources disposes it.
        /// </summary>
        private SshProxyTunnel sshProxyTunnel;

        /// <summary>
        /// Set when a session that had completed login disconnects. After that, screenshots return
        /// null and the leave-fullscreen handler does nothing.
        /// </summary>
        private bool rdpClientRequestClose = false;

        // Clipboard sync state
        private bool allowClientToServer = false;
        /// <summary>
        /// Both direction flags stay false unless ConfigureClipboardRedirection finds a restricted
        /// direction. When they are equal, StartClipboardSync starts no timer.
        /// </summary>
        private bool allowServerToClient = false;
        /// <summary>
        /// Ticks on the UI thread, because DispatcherTimer raises Tick through the dispatcher.
        /// </summary>
        private DispatcherTimer clipboardSyncTimer;
        /// <summary>
        /// Windows clipboard sequence number at the last check. Local-to-remote sync is only
        /// attempted after this number changes.
        /// </summary>
        private uint lastClipboardSequence;

        // Cached unmanaged COM delegates for clipboard sync (avoids per-tick QI/Marshal/reflection)
        private RawCanSyncDelegate cachedCanSyncRemoteToLocal;
        /// <summary>
        /// These delegates point straight into the IMsRdpClipboard vtable of cachedClipboardPtr and
        /// are only valid while that pointer is held. Only the pair for an allowed direction is
        /// filled.
        /// </summary>
        private RawComMethodDelegate cachedSyncRemoteToLocal;
        private RawCanSyncDelegate cachedCanSyncLocalToRemote;
        private RawComMethodDelegate cachedSyncLocalToRemote;
        /// <summary>
        /// Owns one COM reference obtained from the Clipboard getter. Every cached delegate takes
        /// it as its this pointer, and ReleaseClipboardComPointers releases it.
        /// </summary>
        private IntPtr cachedClipboardPtr = IntPtr.Zero;

        /// <summary>
        /// Native shape of the CanSync... methods: an HRESULT return value plus a VARIANT_BOOL out
        /// flag saying whether a sync is possible.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int RawCanSyncDelegate(IntPtr pThis, [MarshalAs(UnmanagedType.VariantBool)] out bool pfSync);
        /// <summary>
        /// Native shape of the Sync... methods, which take only the this pointer and return an
        /// HRESULT.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int RawComMethodDelegate(IntPtr pThis);
        /// <summary>
        /// Native shape of the Clipboard property getter, which returns the IMsRdpClipboard
        /// interface pointer through an out parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int RawGetClipboardDelegate(IntPtr pThis, out IntPtr ppClipboard);
        /// <summary>
        /// Vtable slot index of the Clipboard getter, taken from
        /// ComInterop.GetComSlotForMethodInfo. Because the field is static and Lazy, the reflection
        /// runs once per process, on first use.
        /// </summary>
        private static readonly Lazy<int> s_clipboardGetterSlot = new Lazy<int>(() =>
            ComInterop.GetComSlotForMethodInfo(typeof(IMsRdpClientNonScriptable7).GetProperty("Clipboard").GetGetMethod()));
        /// <summary>
        /// Slot indexes for the four IMsRdpClipboard methods, resolved lazily in the same way. A
        /// direction's two slots are only read when that direction is allowed.
        /// </summary>
        private static readonly Lazy<int> s_canSyncRemoteToLocalSlot = new Lazy<int>(() =>
            ComInterop.GetComSlotForMethodInfo(typeof(IMsRdpClipboard).GetMethod("CanSyncRemoteClipboardToLocalSession")));
        private static readonly Lazy<int> s_syncRemoteToLocalSlot = new Lazy<int>(() =>
            ComInterop.GetComSlotForMethodInfo(typeof(IMsRdpClipboard).GetMethod("SyncRemoteClipboardToLocalSession")));
        private static readonly Lazy<int> s_canSyncLocalToRemoteSlot = new Lazy<int>(() =>
            ComInterop.GetComSlotForMethodInfo(typeof(IMsRdpClipboard).GetMethod("CanSyncLocalClipboardToRemoteSession")));
        private static readonly Lazy<int> s_syncLocalToRemoteSlot = new Lazy<int>(() =>
            ComInterop.GetComSlotForMethodInfo(typeof(IMsRdpClipboard).GetMethod("SyncLocalClipboardToRemoteSession")));

        /// <summary>
        /// Resolves its services from the MvvmCross IoC container, so ISessionManager,
        /// ILoggerFactory, IAppWaitStateManager and ILocalization must be registered before the
        /// control is constructed.
        /// </summary>
        public RdpControl()
        {
            InitializeComponent();

            // The settings wrapper starts without a client; CreateClient attaches one later
            // through SetClient.
            this.Settings = new RdpSettingsWrapper();
            this.sessionManager = Mvx.IoCProvider.GetSingleton<ISessionManager>();

            var logFactory = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
            this.log = logFactory.CreateLogger<RdpControl>();
            this.waitStateManager = Mvx.IoCProvider.GetSingleton<IAppWaitStateManager>();
            this.localization = Mvx.IoCProvider.GetSingleton<ILocalization>();
            // The DPI handler is attached in Loaded rather than here. CleanResources detaches both
            // handlers.
            this.Loaded += RdpControl_Loaded;
        }

        #region Events

        /// <summary>
        /// Event refiring from Native client.
        /// </summary>
        public event EventHandler<String> OnConnectionError;

        /// <summary>
        /// Event refiring from Native client.
        /// </summary>
        public event EventHandler OnConnectionLost;

        /// <summary>
        /// Event refiring from Native client.
        /// </summary>
        public event EventHandler OnConnectionSuccess;

        /// <summary>
        /// Event refiring from Native client.
        /// </summary>
        public event EventHandler OnFullScreenExit;

        /// <summary>
        /// Event refiring from Native client.
        /// </summary>
        public event EventHandler<bool> OnSetWaitState;

        /// <summary>
        /// Raised by RdpClient_OnAutoReconnected once a reconnect has finished and a fullscreen
        /// sync or a resize has been requested.
        /// </summary>
        public event EventHandler OnAutoReconnected;

        ///<summary>Event from Native client about switching user session</summary>
        public event EventHandler OnSignOutUserDisconnected;

        /// <summary>
        /// Fullscreen state tracked by the control itself, so it can be read without touching the
        /// ActiveX client. UpdateSize does nothing while it is true, and CleanResources then skips
        /// disposing the host.
        /// </summary>
        public bool SafeIsFullScreen { get; private set; }

        /// <summary>
        /// Read by Connect to decide whether the session starts in fullscreen.
        /// </summary>
        public bool CreateInFullScreen { get; set; }
        #endregion

        /// <summary>
        /// Whether the fullscreen display settings are synchronized with the session
        /// after switching to or from fullscreen.
        /// </summary>
        public bool IsFullscreenReconnectSupported
        {
            // Only the client-area desktop size gets a display sync after fullscreen changes.
            // Other sizes only toggle the native FullScreen property.
            get { return Settings.DesktopSize == Common.Constants.DesktopSize.ClientArea; }
        }

        #region "IClientHandler members"
        /// <summary>
        /// Access to fullscreen of native client.
        /// </summary>
        public bool IsFullScreen
        {
            // Reads the native property only while connected; in any other state it reports false.
            // The setter starts FullScreenHandling without awaiting it, so it returns before the
            // display sync finishes.
            get { return IsConnected ? rdpClient.FullScreen : false; }
            set
            {
                FullScreenHandling(value);
            }
        }

        /// <summary>
        /// In fullscreen, hides the embedded client behind a masking border with a localized note
        /// and a button that brings the fullscreen window forward. In windowed mode, shows the
        /// client and hides the button.
        /// </summary>
        private void UpdateLayout(bool isFullScreen)
        {
            if (isFullScreen)
            {
                maskingBorder.Visibility = Visibility.Visible;
                rdpBorder.Visibility = Visibility.Hidden;
                BackgroundText.Text = this.localization.GetText("SecretServerExternalAppSessionViewModel", "TextBlock_FullScreen");
                ClickHereButton.Visibility = Visibility.Visible;
            }
            else
            {
                maskingBorder.Visibility = Visibility.Hidden;
                rdpBorder.Visibility = Visibility.Visible;
                BackgroundText.Text = this.localization.GetText("SecretServerExternalAppSessionViewModel", "TextBlock_Switch");
                ClickHereButton.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Check if client created.
        /// </summary>
        public bool IsClientCreated
        {
            get { return rdpClient != null; }
        }


        /// <summary>
        /// Access to settings of native client.
        /// </summary>
        internal RdpSettingsWrapper Settings { get; private set; }


        /// <summary>
        /// Return RDP server address.
        /// </summary>
        /// <returns></returns>
        public string GetTargetComputerAddress()
        {
            // With an RDP proxy and a named target, the result reads like "target through proxy
            // gateway:443". Otherwise it is just "server:port".
            if (this.Settings.IsRdpProxy && !string.IsNullOrEmpty(Settings.TargetComputerName))
            {
                return this.Settings.TargetComputerName + " through proxy " + this.Settings.Server + ":" + this.Settings.Port;
            }

            return this.Settings.Server + ":" + this.Settings.Port;
        }

        /// <summary>
        /// Enough to try a connection when either the server or the proxied target computer name is
        /// set.
        /// </summary>
        public bool IsTargetValid => !string.IsNullOrEmpty(Settings.Server) || !string.IsNullOrEmpty(Settings.TargetComputerName);

        /// <summary>
        /// Return if client is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool ret = rdpClient != null;
                if (ret == true)
                {
                    // AxHost throws InvalidActiveXStateException when the ActiveX control is not
                    // in a usable state. That case is logged and treated as not connected.
                    try
                    {
                        ret = (ConnectionStatusEnum)rdpClient.Connected == ConnectionStatusEnum.Connected;
                    }
                    catch (AxHost.InvalidActiveXStateException e)
                    {
                        this.log.LogDebug($"Error while checking connection State: {e}");
                        ret = false;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Return if client is connecting.
        /// </summary>
        public bool IsConnecting
        {
            get
            {
                bool ret = rdpClient != null;

                if (ret == true)
                {
                    // Same state read as IsConnected, but this property is true only for the
                    // Connecting state.
                    try
                    {
                        ret = (ConnectionStatusEnum)rdpClient.Connected == ConnectionStatusEnum.Connecting;
                    }
                    catch (AxHost.InvalidActiveXStateException e)
                    {
                        this.log.LogDebug($"Error while checking connection State: {e}");
                        ret = false;
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Used as the connection bar text and as the window title searched for when locating the
        /// client window.
        /// </summary>
        public string FullScreenTitle { get; set; }

        /// <summary>
        /// Resize client ActiveX control.
        /// </summary>
        /// <param name="bounds"></param>
        public void SetClientAreaSize(Rectangle bounds)
        {
            // Sets the WinForms bounds of the hosting control directly, in pixels.
            this.RdpWinFormControl.Bounds = bounds;
        }

        /// <summary>
        /// Create and initialize native client.
        /// </summary>
        public void CreateClient()
        {
            // Order matters here. InitializeRdpClient must run before RdpClient and IsClient11 are
            // read, and the settings wrapper must hold the client before events can trigger work
            // that uses it.
            this.RdpWinFormControl.InitializeRdpClient();
            this.rdpClient = this.RdpWinFormControl.RdpClient;
            Settings.SetClient(this.rdpClient);
            this.isClient11 = this.RdpWinFormControl.IsClient11;
            this.log.LogDebug("RDP client initialized: " + (isClient11 ? "Client 11" : "Client 9"));

            SubscribeClientEvents();
        }

        /// <summary>
        /// Subscribe on ActiveX events.
        /// </summary>
        private void SubscribeClientEvents()
        {
            // Both wrappers expose the same events on different classes, so each branch casts to
            // its concrete type. The two lists must stay identical and be mirrored exactly in
            // UnsubscribeClientEvents.
            if (isClient11)
            {
                var client = (AxMsRdpClient11NotSafeForScripting)this.rdpClient;

                client.OnLoginComplete += this.RdpClient_OnLoginComplete;
                client.OnConfirmClose += this.RdpClient_OnConfirmClose;
                client.OnConnected += this.RdpClient_OnConnected;
                client.OnAutoReconnecting += this.RdpClient_OnAutoReconnecting;
                client.OnAutoReconnected += this.RdpClient_OnAutoReconnected;
                client.OnDisconnected += this.RdpClient_OnDisconnected;
                client.OnUserNameAcquired += this.RdpClient_OnUserNameAcquired;
                client.OnAuthenticationWarningDisplayed += this.RdpClient_OnAuthenticationWarningDisplayed;
                client.OnAuthenticationWarningDismissed += this.RdpClient_OnAuthenticationWarningDismissed;
                client.OnLeaveFullScreenMode += this.RdpClient_OnLeaveFullScreenMode;
                client.OnFatalError += this.RdpClient_OnFatalError;
            }
            else
            {
                var client = (AxMsRdpClient9NotSafeForScripting)this.rdpClient;

                client.OnLoginComplete += this.RdpClient_OnLoginComplete;
                client.OnConfirmClose += this.RdpClient_OnConfirmClose;
                client.OnConnected += this.RdpClient_OnConnected;
                client.OnAutoReconnecting += this.RdpClient_OnAutoReconnecting;
                client.OnAutoReconnected += this.RdpClient_OnAutoReconnected;
                client.OnDisconnected += this.RdpClient_OnDisconnected;
                client.OnUserNameAcquired += this.RdpClient_OnUserNameAcquired;
                client.OnAuthenticationWarningDisplayed += this.RdpClient_OnAuthenticationWarningDisplayed;
                client.OnAuthenticationWarningDismissed += this.RdpClient_OnAuthenticationWarningDismissed;
                client.OnLeaveFullScreenMode += this.RdpClient_OnLeaveFullScreenMode;
                client.OnFatalError += this.RdpClient_OnFatalError;
            }
        }

        /// <summary>
        /// Unsubscribe on ActiveX events.
        /// </summary>
        private void UnsubscribeClientEvents()
        {
            // Removes exactly the handlers added in SubscribeClientEvents, using the same type
            // branch chosen by isClient11.
            if (isClient11)
            {
                var client = (AxMsRdpClient11NotSafeForScripting)this.rdpClient;

                client.OnLoginComplete -= this.RdpClient_OnLoginComplete;
                client.OnConfirmClose -= this.RdpClient_OnConfirmClose;
                client.OnConnected -= this.RdpClient_OnConnected;
                client.OnAutoReconnecting -= this.RdpClient_OnAutoReconnecting;
                client.OnAutoReconnected -= this.RdpClient_OnAutoReconnected;
                client.OnDisconnected -= this.RdpClient_OnDisconnected;
                client.OnUserNameAcquired -= this.RdpClient_OnUserNameAcquired;
                client.OnAuthenticationWarningDisplayed -= this.RdpClient_OnAuthenticationWarningDisplayed;
                client.OnAuthenticationWarningDismissed -= this.RdpClient_OnAuthenticationWarningDismissed;
                client.OnLeaveFullScreenMode -= this.RdpClient_OnLeaveFullScreenMode;
                client.OnFatalError -= this.RdpClient_OnFatalError;
            }
            else
            {
                var client = (AxMsRdpClient9NotSafeForScripting)this.rdpClient;

                client.OnLoginComplete -= this.RdpClient_OnLoginComplete;
                client.OnConfirmClose -= this.RdpClient_OnConfirmClose;
                client.OnConnected -= this.RdpClient_OnConnected;
                client.OnAutoReconnecting -= this.RdpClient_OnAutoReconnecting;
                client.OnAutoReconnected -= this.RdpClient_OnAutoReconnected;
                client.OnDisconnected -= this.RdpClient_OnDisconnected;
                client.OnUserNameAcquired -= this.RdpClient_OnUserNameAcquired;
                client.OnAuthenticationWarningDisplayed -= this.RdpClient_OnAuthenticationWarningDisplayed;
                client.OnAuthenticationWarningDismissed -= this.RdpClient_OnAuthenticationWarningDismissed;
                client.OnLeaveFullScreenMode -= this.RdpClient_OnLeaveFullScreenMode;
                client.OnFatalError -= this.RdpClient_OnFatalError;
            }
        }

        /// <summary>
        /// A fatal client error skips the close request and goes straight to tearing down the host,
        /// events and tunnel.
        /// </summary>
        private void RdpClient_OnFatalError(object sender, IMsTscAxEvents_OnFatalErrorEvent e)
        {
            this.CleanResources();
        }

        /// <summary>
        /// Locks the session view model while the client shows its authentication warning; the
        /// dismissed event unlocks it. DataContext must implement ISessionViewModel, or the cast
        /// throws.
        /// </summary>
        private void RdpClient_OnAuthenticationWarningDisplayed(object sender, EventArgs e)
        {
            ((ISessionViewModel)this.DataContext).LockSession(true);
        }

        private void RdpClient_OnAuthenticationWarningDismissed(object sender, EventArgs e)
        {
            ((ISessionViewModel)this.DataContext).LockSession(false);
        }

        /// <summary>
        /// Pushes a new desktop size to the session, at most 20 attempts. The arguments are desktop
        /// width and height, physical width and height, orientation 0, and desktop and device scale
        /// factors of 100. Nothing is sent while SafeIsFullScreen is set.
        /// </summary>
        public async Task UpdateSize(int width, int height)
        {
            if (this.SafeIsFullScreen)
            {
                return;
            }

            // Only the exception paths wait, 1 s each. A pass where the client is not connected or
            // the size is zero or negative goes straight to the next attempt. If every attempt
            // throws, the loop waits about 20 s in total before giving up.
            for (int i = 0; i < 20; i++)
            {
                try
                {

                    // Connected == 1 matches ConnectionStatusEnum.Connected. With a null client
                    // the comparison is false, so nothing is sent.
                    var triggerMode = rdpClient?.Connected == 1 && width > 0 && height > 0;
                    if (triggerMode)
                    {
                        rdpClient?.UpdateSessionDisplaySettings((uint)width, (uint)height, (uint)width,
                            (uint)height,
                            0, 100, 100);
                        return;
                    }
                }
                catch (COMException ex)
                {
                    this.log.LogError($"Failed to update RDP size, retrying...COM error: {ex.Message} ({ex.HResult:X})");
                    await Task.Delay(1000);
                }
                catch (Exception ex)
                {
                    this.log.LogError($"Failed to update RDP size, retrying...error: {ex.Message} ({ex.HResult:X})");
                    await Task.Delay(1000);
                }
            }

            // Reached only when none of the 20 attempts sent the size.
            this.log.LogWarning("Cannot change RDP size");
        }

        /// <summary>
        /// Shows the wait state and creates a fresh completion source, so a DPI change during the
        /// reconnect waits until the reconnect is done.
        /// </summary>
        private void RdpClient_OnAutoReconnecting(object sender, IMsTscAxEvents_OnAutoReconnectingEvent e)
        {
            OnSetWaitState?.Invoke(this, true);

            this.reconnectCompleted = new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Once reconnected, the session gets its display back: the fullscreen sync in fullscreen,
        /// or a resize to the host's current pixel size when windowed. Neither call is awaited.
        /// </summary>
        private void RdpClient_OnAutoReconnected(object sender, EventArgs e)
        {
            this.OnSetWaitState?.Invoke(this, false);

            if (IsFullScreen)
            {
                this.SetFullscreenSettings(rdpClient.FullScreen);
            }
            else
            {
                UpdateSize(this.RdpWinFormControl.Width, this.RdpWinFormControl.Height);
            }

            OnAutoReconnected.Invoke(this, null);

            // Completing the source releases an awaiting AxWinFormsHost_DpiChanged. Clearing it
            // afterwards makes later DPI changes run without waiting.
            this.reconnectCompleted.SetResult(true);
            this.reconnectCompleted = null;
        }

        /// <summary>
        /// isReconnecting lets the switch run before a connection exists;
        /// ConfigureClientFullScreenDisplayParams relies on this during Connect. SafeIsFullScreen
        /// and the layout change before the native property, so UpdateSize stops sending windowed
        /// sizes at once.
        /// </summary>
        private async Task FullScreenHandling(bool value, bool isReconnecting = false)
        {
            if (IsConnected || isReconnecting)
            {
                this.SafeIsFullScreen = value;

                this.UpdateLayout(value);

                rdpClient.FullScreen = value;
                await this.SetFullscreenSettings(value);
            }
            else if (!value && IsConnecting)
            {
                rdpClient.FullScreen = false;
                this.SafeIsFullScreen = false;
            }
        }

        /// <summary>
        /// Applies the fullscreen state and, where supported, synchronizes the session
        /// display settings. Retries in case the client is not yet in a state to accept the sync
        /// (the same reason UpdateSize retries).
        /// </summary>
        private async Task SetFullscreenSettings(bool fullscreen)
        {
            // The native fullscreen flag is applied even when no display sync follows.
            rdpClient.FullScreen = fullscreen;

            if (!IsFullscreenReconnectSupported)
            {
                return;
            }

            // Polls until the client reports connected, at most 20 times. A pass where the client
            // is not connected waits 1 s, and a pass that throws waits 2 s. For example, if the
            // client connects on the third pass, about 2 s pass before SyncSessionDisplaySettings
            // runs.
            for (int i = 0; i < 20; i++)
            {
                try
                {
                    if (this.rdpClient?.Connected == 1)
                    {
                        this.rdpClient.SyncSessionDisplaySettings();
                        return;
                    }
                }
                catch
                {
                    // Client not ready to accept the sync yet; retry
                    await Task.Delay(1000);
                }
                await Task.Delay(1000);
            }

            this.log.LogWarning("Cannot change fullscreen display settings");
        }

        /// <summary>
        /// Rescales the hosted control when the DPI changes.
        /// </summary>
        private async void AxWinFormsHost_DpiChanged(object sender, DpiChangedEventArgs e)
        {
            // Waits for an automatic reconnect in progress to finish before scaling, so the child
            // is not rescaled in the middle of a reconnect.
            if (this.reconnectCompleted != null)
            {
                await this.reconnectCompleted.Task;
            }

            var host = (WindowsFormsHost)sender;
            var child = host.Child;

            this.log.LogDebug($"WinFormsHost_DpiChanged: e.OldDpi.PixelsPerDip={e.OldDpi.PixelsPerDip}, e.NewDpi.PixelsPerDip={e.NewDpi.PixelsPerDip}");

            // Only a change from the last applied value rescales the control. Repeated events with
            // the same DPI would otherwise scale the child again each time.
            if (currentPixelsPerDpi != e.NewDpi.PixelsPerDip)
            {
                // The factor is the ratio of new to old DPI. For example, moving from 1.0 to 1.5
                // PixelsPerDip gives 1.5, and Control.Scale multiplies the child's size by that
                // factor.
                var scaleFactor = (float)(e.NewDpi.PixelsPerDip / e.OldDpi.PixelsPerDip);

                this.log.LogDebug($"WinFormsHost_DpiChanged: scaleFactor={scaleFactor}");

                child.Scale(new SizeF(scaleFactor, scaleFactor));

                currentPixelsPerDpi = e.NewDpi.PixelsPerDip;
            }
        }

        /// <summary>
        /// Subscribed together with the other client events; it takes no action on the acquired
        /// user name.
        /// </summary>
        private void RdpClient_OnUserNameAcquired(object sender, IMsTscAxEvents_OnUserNameAcquiredEvent e)
        {

        }

        /// <summary>
        /// Connect to rdp server without reconnect
        /// </summary>
        public async Task Connect()
        {
            try
            {
                // The NTLM pre-flight check runs only for direct connections (no RDP proxy and no
                // SSH proxy). It returns an exception object when it refuses the connection, and
                // that object is thrown to the caller.
                if (!this.Settings.IsRdpProxy && !this.Settings.UseSshProxy)
                {
                    var preflight = Utills.NtlmPreflight.CheckOutgoingNtlmBlocked(
                        this.Settings.Server, this.Settings.Domain, this.Settings.UserName);
                    if (preflight != null)
                    {
                        this.log.LogWarning("Pre-flight refused RDP connection: {Title}", preflight.Title);
                        throw preflight;
                    }
                }

                // With an SSH proxy, the tunnel is created first and kept in a field so
                // CleanResources can dispose it.
                if (this.Settings.UseSshProxy)
                {
                    this.sshProxyTunnel = await this.Settings.ConfigureProxyConnection();
                }
                else
                {
                    this.Settings.ConfigureDirectConnnection();
                }

                ((IMsRdpClientNonScriptable3)rdpClient.GetOcx()).ConnectionBarText = this.FullScreenTitle;

                // When fullscreen display sync is supported, fullscreen goes through
                // FullScreenHandling, whose sync loop waits until the connection is up. Otherwise
                // the normal display parameters are applied and only the native flag is set.
                if (this.CreateInFullScreen)
                {
                    if (this.IsFullscreenReconnectSupported)
                    {
                        this.ConfigureClientFullScreenDisplayParams();
                    }
                    else
                    {
                        this.Settings.ConfigureClientDisplayParams();
                        this.rdpClient.FullScreen = true;
                    }

                    this.SafeIsFullScreen = true;
                }
                else
                {
                    this.Settings.ConfigureClientDisplayParams();
                }

                // Client options, clipboard redirection and the manual clipboard sync property are
                // all applied before the native Connect call below.
                this.Settings.ConfigureClientOptions();
                this.ConfigureClipboardRedirection();

                this.SetupManualClipboardSync();

                rdpClient.Connect();
            }
            catch (Exception)
            {
                {
                    // Any failure during setup clears the wait state before the exception is
                    // rethrown to the caller.
                    this.OnSetWaitState?.Invoke(this, false);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns native client screenshot for further browser rendering.
        /// </summary>
        /// <returns></returns>
        public object GetScreenshot()
        {
            // Returns null once DestroyClient has run or the established session has ended.
            // Otherwise capture runs on the UI thread, because it reads the AxHost handle and
            // queries window state.
            if (1 == Interlocked.CompareExchange(ref closeFlag, 0, 0))
            {
                return null;
            }

            if (rdpClientRequestClose)
            {
                return null;
            }

            return this.Dispatcher.Invoke(() => { return GetScreenshotFromActivexWindow(); });
        }

        /// <summary>
        /// Closed native client release resources. 
        /// </summary>
        public void DestroyClient()
        {
            // CompareExchange stores 1 and returns the old value, so only the first call
            // continues. If RequestClose returns false, cleanup waits for OnDisconnected, which
            // sees closeFlag set and calls CleanResources.
            if (1 == Interlocked.CompareExchange(ref closeFlag, 1, 0))
            {
                return;
            }

            {
                try
                {
                    var requestClose = this.RequestClose();
                    if (requestClose)
                    {
                        this.CleanResources();
                    }
                }
                catch (Exception e)
                {
                    log.LogError(e.ToString());
                }
            }
        }

        /// <summary>
        /// Set focus to rdp window.
        /// </summary>
        public void FocusClient()
        {
            // ContextIdle priority lets pending layout and input work run before focus moves to
            // the client.
            if (this.IsClientCreated)
            {
                /*
                 * Proceed if ClientFocusOperation is null (It means it hasn't been used yet)
                 * OR
                 * Status is DispatcherOperationStatus.Completed (It means it has just finished)
                 */
                if (this.clientFocusOperation == null || this.clientFocusOperation.Status ==
                    DispatcherOperationStatus.Completed)
                {
                    this.clientFocusOperation = this.Dispatcher.BeginInvoke(new Action(this.FocusRdp),
                        DispatcherPriority.ContextIdle);
                }
            }
        }

        private void FocusRdp()
        {
            // A focus request still queued when DestroyClient runs does nothing.
            if (1 == Interlocked.CompareExchange(ref closeFlag, 0, 0))
            {
                return;
            }

            rdpClient?.Focus();
        }

        /// <summary>
        /// Finds the window currently showing the session, then copies its pixels into a bitmap and
        /// returns the encoded bytes. It returns null when no window is found, the window has no
        /// size, or the root window is minimized.
        /// </summary>
        public object GetScreenshotFromActivexWindow()
        {
            IntPtr rdpWindow = IntPtr.Zero;

            // The windowed handle is searched again on every call; the fullscreen handle is
            // searched only while it is zero.
            this.rdpWindowHandle = FindRdpWindow();
            if (this.rdpFullScreenWindowHandle == IntPtr.Zero && this.IsFullScreen)
            {
                this.rdpFullScreenWindowHandle = FindRdpFullScreenWindow();
            }


            if (this.IsFullScreen)
            {
                rdpWindow = this.rdpFullScreenWindowHandle;
            }
            else
            {
                rdpWindow = this.rdpWindowHandle;
            }

            // A zero handle means the window search failed, so the frame is skipped.
            if (rdpWindow == IntPtr.Zero)
            {
                this.log.LogDebug("Frame missed. Bad handle. Fullscreen: {IsFullScreen}. Title: {FullScreenTitle}", IsFullScreen, FullScreenTitle);
                return null;
            }

            WinapiUtils.User32.RECT rect = new WinapiUtils.User32.RECT();
            WinapiUtils.User32.GetWindowRect(rdpWindow, ref rect);

            // For example, a rectangle from (100,50) to (1380,770) gives a 1280 by 720 capture.
            int width = rect.right - rect.left;
            int height = rect.bottom - rect.top;

            if (width == 0 || height == 0)
            {
                this.log.LogDebug("Frame missed. Bad size. Fullscreen: {IsFullScreen}. Title: {FullScreenTitle}", IsFullScreen, FullScreenTitle);
                return null;
            }

            // Detecting Window taskbar minimize, which moves the window to negative coordinates
            if (rect.top < 0 && rect.bottom < 0 && rect.left < 0 && rect.right < 0)
            {
                // Look at the master window to see if its restore state
                IntPtr hwndParent = WinapiUtils.User32.GetAncestor(rdpWindow, /*GA_ROOT*/ 2u);
                // Negative coordinates alone do not skip the frame; the frame is dropped only when
                // the root window is actually minimized.
                if (hwndParent != IntPtr.Zero && WinapiUtils.User32.IsIconic(hwndParent))
                {
                    this.log.LogDebug("Frame missed. RDP ActiveX control is minimized.");
                    return null;
                }
            }

            // The bitmap has the window's size. The bitmap and Graphics are disposed by the using
            // blocks, after both device contexts have been released.
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics gfx = Graphics.FromImage(bmp))
                {
                    // GetHdc locks the Graphics object until ReleaseHdc. GetWindowDC covers the
                    // whole window, including the non-client area, and must be returned with
                    // ReleaseDC.
                    IntPtr hdcBitmap = gfx.GetHdc();
                    IntPtr gdiWindow = WinapiUtils.User32.GetWindowDC(rdpWindow);

                    // Copies the window starting at its top-left corner into the bitmap.
                    BitBlt(hdcBitmap, 0, 0, width, height, gdiWindow, 0, 0, SRCCOPY | CAPTUREBLT);

                    WinapiUtils.User32.ReleaseDC(rdpWindow, gdiWindow);
                    gfx.ReleaseHdc(hdcBitmap);
                }

                // ImageConverter turns the bitmap into an encoded byte array, which is returned as
                // object.
                return (byte[])new ImageConverter().ConvertTo(bmp, typeof(byte[]));
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Runs the fullscreen switch in reconnect mode, so it works before the connection exists.
        /// It is not awaited, so its display-sync loop keeps polling in the background until the
        /// client connects.
        /// </summary>
        private void ConfigureClientFullScreenDisplayParams()
        {
            FullScreenHandling(true, true);
            this.rdpWindowHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Reads the clipboard direction restrictions from the application settings
        /// and configures RDP clipboard redirection accordingly.
        /// </summary>
        private void ConfigureClipboardRedirection()
        {
            // Restriction values are read from the resolved IAppSettings, which must be an
            // AppSettings instance or the cast throws.
            AppSettings settings = (AppSettings)Mvx.IoCProvider.Resolve<IAppSettings>();

            // Only the exact string "1" counts as disabled; any other value leaves that direction
            // enabled.
            bool disableClientToServer = settings.GetConfigValue(GeneralConfigKey.DisableClipboardClientToServer, false, false) == "1";
            bool disableServerToClient = settings.GetConfigValue(GeneralConfigKey.DisableClipboardServerToClient, false, false) == "1";

            // With no restrictions, the session's own RedirectClipboard setting applies in both
            // directions, and both allow flags stay false, so no manual sync runs.
            if (!disableClientToServer && !disableServerToClient)
            {
                this.rdpClient.AdvancedSettings7.RedirectClipboard = this.Settings.RedirectClipboard;
                this.log.LogDebug($"Clipboard redirection: no restrictions, RedirectClipboard={this.Settings.RedirectClipboard}");
                return;
            }

            // At least one direction is disabled
            this.allowServerToClient = this.Settings.RedirectClipboard && !disableServerToClient;
            this.allowClientToServer = this.Settings.RedirectClipboard && !disableClientToServer;

            if (!this.allowServerToClient && !this.allowClientToServer)
            {
                // Both disabled: disable built-in clipboard entirely
                this.rdpClient.AdvancedSettings7.RedirectClipboard = false;
                this.log.LogDebug("Clipboard redirection: both directions blocked, RedirectClipboard=False");
                return;
            }

            // Redirection stays on so the clipboard channel exists. SetupManualClipboardSync and
            // the timer then limit copying to the allowed direction.
            this.rdpClient.AdvancedSettings7.RedirectClipboard = true;
            this.log.LogDebug($"Clipboard redirection with restrictions: AllowClientToServer={this.allowClientToServer}, AllowServerToClient={this.allowServerToClient}, RedirectClipboard=True");
        }

        /// <summary>
        /// Switches the client to manual clipboard synchronization when a direction is restricted.
        /// </summary>
        private void SetupManualClipboardSync()
        {
            // Does nothing when neither direction is allowed, which covers both the unrestricted
            // case and the case where both directions are blocked.
            if (!this.allowClientToServer && !this.allowServerToClient)
            {
                return;
            }

            try
            {
                // Sets the client's ManualClipboardSyncEnabled extended property. A failure is
                // only logged, which leaves redirection as configured above.
                var extSettings = ((IMsRdpExtendedSettings)this.rdpClient.GetOcx());
                object value = true;
                extSettings.set_Property("ManualClipboardSyncEnabled", ref value);
                this.log.LogDebug("ManualClipboardSyncEnabled set to true");
            }
            catch (Exception ex)
            {
                this.log.LogDebug("Failed to configure ManualClipboardSyncEnabled: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a timer that manually syncs clipboard based on direction settings.
        /// Uses the official MSTSC COM API: CanSyncRemoteClipboardToLocalSession / SyncRemoteClipboardToLocalSession
        /// and CanSyncLocalClipboardToRemoteSession / SyncLocalClipboardToRemoteSession.
        /// Only active when unidirectional clipboard is requested.
        /// </summary>
        private void StartClipboardSync()
        {
            // Called from RdpClient_OnConnected. Equal flags mean either no restriction or no
            // clipboard at all; only a one-way setting reaches the timer.
            if (this.allowClientToServer == this.allowServerToClient)
            {
                // No unidirectional clipboard restrictions
                return;
            }

            // With client 9, no timer runs, even though redirection stays enabled as configured.
            if (!this.isClient11)
            {
                this.log.LogWarning("Unidirectional clipboard restrictions require RDP Client 11. Clipboard will operate without directional restrictions.");
                return;
            }

            // Stop any existing timer first
            StopClipboardSync();

            // Any timer and delegates left from an earlier connection were released by
            // StopClipboardSync just above, before new pointers are cached.
            if (!InitializeClipboardComPointers())
            {
                this.log.LogDebug("Failed to initialize clipboard COM pointers, clipboard sync disabled");
                return;
            }

            // Takes the current sequence number as the starting point, so content already on the
            // local clipboard is not pushed when the session starts.
            this.lastClipboardSequence = GetClipboardSequenceNumber();

            this.clipboardSyncTimer = new DispatcherTimer();
            // Checks both directions every 200 ms on the UI thread.
            this.clipboardSyncTimer.Interval = TimeSpan.FromMilliseconds(200);
            this.clipboardSyncTimer.Tick += ClipboardSyncTimer_Tick;
            this.clipboardSyncTimer.Start();

            this.log.LogDebug($"Clipboard sync timer started (allowServerToClient={this.allowServerToClient}, allowClientToServer={this.allowClientToServer})");
        }

        /// <summary>
        /// Stops the clipboard sync timer and releases cached COM delegates.
        /// </summary>
        private void StopClipboardSync()
        {
            // Can be called repeatedly. The timer and the pointer each check their own null or
            // zero state before being released.
            if (this.clipboardSyncTimer != null)
            {
                this.clipboardSyncTimer.Stop();
                this.clipboardSyncTimer.Tick -= ClipboardSyncTimer_Tick;
                this.clipboardSyncTimer = null;
                this.log.LogDebug("Clipboard sync timer stopped");
            }

            ReleaseClipboardComPointers();
        }

        /// <summary>
        /// Clears the delegates together with the pointer they were built from, so no delegate
        /// outlives the COM reference.
        /// </summary>
        private void ReleaseClipboardComPointers()
        {
            this.cachedCanSyncRemoteToLocal = null;
            this.cachedSyncRemoteToLocal = null;
            this.cachedCanSyncLocalToRemote = null;
            this.cachedSyncLocalToRemote = null;
            if (this.cachedClipboardPtr != IntPtr.Zero)
            {
                Marshal.Release(this.cachedClipboardPtr);
                this.cachedClipboardPtr = IntPtr.Zero;
                this.log.LogDebug("Cached clipboard COM pointer released");
            }
        }

        /// <summary>
        /// Caches IMsRdpClipboard delegates as unmanaged function pointers.
        /// Avoids per-tick QI/GetProperty/IL-emit overhead in Marshal.GetDelegateForFunctionPointer.
        /// </summary>
        private bool InitializeClipboardComPointers()
        {
            // Calls the Clipboard getter directly through the vtable. The interface pointer from
            // GetComInterfaceForObject carries its own reference, which the finally block releases
            // on every path, including the early return.
            IntPtr outerClientPtr = IntPtr.Zero;
            try
            {
                outerClientPtr = Marshal.GetComInterfaceForObject(this.rdpClient.GetOcx(), typeof(IMsRdpClientNonScriptable7));

                int getterSlot = s_clipboardGetterSlot.Value;
                IntPtr clipboardPtr;
                // The first ReadIntPtr gets the vtable address from the object, and the second
                // reads the function pointer at slot × pointer size. For example, slot 10 on a
                // 64-bit process is byte offset 80.
                int hr = Marshal.GetDelegateForFunctionPointer<RawGetClipboardDelegate>(
                    Marshal.ReadIntPtr(Marshal.ReadIntPtr(outerClientPtr), getterSlot * IntPtr.Size))(outerClientPtr, out clipboardPtr);

                // A negative HRESULT or a null interface pointer means the clipboard object could
                // not be obtained.
                if (hr < 0 || clipboardPtr == IntPtr.Zero)
                {
                    this.log.LogDebug($"InitializeClipboardComPointers: get_Clipboard HRESULT 0x{hr:X8}");
                    return false;
                }

                // The returned interface reference is kept here until ReleaseClipboardComPointers
                // releases it.
                this.cachedClipboardPtr = clipboardPtr;
                IntPtr vtable = Marshal.ReadIntPtr(clipboardPtr);

                // Builds delegates only for allowed directions. The tick handler checks each
                // delegate for null before calling it.
                if (this.allowServerToClient)
                {
                    IntPtr p1 = Marshal.ReadIntPtr(vtable, s_canSyncRemoteToLocalSlot.Value * IntPtr.Size);
                    this.cachedCanSyncRemoteToLocal = Marshal.GetDelegateForFunctionPointer<RawCanSyncDelegate>(p1);
                    IntPtr p2 = Marshal.ReadIntPtr(vtable, s_syncRemoteToLocalSlot.Value * IntPtr.Size);
                    this.cachedSyncRemoteToLocal = Marshal.GetDelegateForFunctionPointer<RawComMethodDelegate>(p2);
                }

                if (this.allowClientToServer)
                {
                    IntPtr p1 = Marshal.ReadIntPtr(vtable, s_canSyncLocalToRemoteSlot.Value * IntPtr.Size);
                    this.cachedCanSyncLocalToRemote = Marshal.GetDelegateForFunctionPointer<RawCanSyncDelegate>(p1);
                    IntPtr p2 = Marshal.ReadIntPtr(vtable, s_syncLocalToRemoteSlot.Value * IntPtr.Size);
                    this.cachedSyncLocalToRemote = Marshal.GetDelegateForFunctionPointer<RawComMethodDelegate>(p2);
                }

                this.log.LogDebug("Clipboard COM pointers cached successfully");
                return true;
            }
            catch (Exception ex)
            {
                this.log.LogDebug("InitializeClipboardComPointers failed: " + ex.Message);
                // Releases whatever was cached before the failure, so no partial set of delegates
                // is left behind.
                ReleaseClipboardComPointers();
                return false;
            }
            finally
            {
                if (outerClientPtr != IntPtr.Zero)
                {
                    Marshal.Release(outerClientPtr);
                }
            }
        }

        /// <summary>
        /// Periodically syncs clipboard directions using cached unmanaged COM delegates.
        /// The COM pointers and delegates are resolved once when the session connects.
        /// </summary>
        private void ClipboardSyncTimer_Tick(object sender, EventArgs e)
        {
            // Skips the tick after cleanup or when initialization did not cache the clipboard
            // pointer.
            if (this.rdpClient == null || this.cachedClipboardPtr == IntPtr.Zero)
            {
                return;
            }

            try
            {
                bool triggered;

                // Server -> local
                if (this.allowServerToClient && this.cachedCanSyncRemoteToLocal != null && this.cachedSyncRemoteToLocal != null)
                {
                    // A non-negative HRESULT means the call succeeded. The copy runs only when the
                    // client also reports that remote content can be synced.
                    int hr1 = this.cachedCanSyncRemoteToLocal(this.cachedClipboardPtr, out triggered);
                    if (hr1 >= 0 && triggered)
                    {
                        this.cachedSyncRemoteToLocal(this.cachedClipboardPtr);
                        this.log.LogDebug("Clipboard: synced remote → local");
                    }
                }

                // Local -> server
                if (this.allowClientToServer && this.cachedCanSyncLocalToRemote != null && this.cachedSyncLocalToRemote != null)
                {
                    // Local copying is attempted only after the local clipboard changes. The new
                    // sequence number is stored before the sync, so the same content is not
                    // offered again on later ticks.
                    uint currentSeq = GetClipboardSequenceNumber();
                    if (currentSeq != this.lastClipboardSequence)
                    {
                        this.lastClipboardSequence = currentSeq;
                        int hr2 = this.cachedCanSyncLocalToRemote(this.cachedClipboardPtr, out triggered);
                        if (hr2 >= 0 && triggered)
                        {
                            this.cachedSyncLocalToRemote(this.cachedClipboardPtr);
                            this.log.LogDebug("Clipboard: synced local → remote");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged, so one failed call does not stop the timer.
                this.log.LogDebug("ClipboardSyncTimer_Tick exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Windows increments this number on each change to the local clipboard.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetClipboardSequenceNumber();

        [DllImport("gdi32.dll")]
        private static extern bool BitBlt(IntPtr hdcDest, int nxDest, int nyDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        /// <summary>
        /// Runs after the client leaves fullscreen on its own. The 200 ms delay lets that
        /// transition settle, and teardown is then checked before the windowed display is restored.
        /// </summary>
        private async void RdpClient_OnLeaveFullScreenMode(object sender, EventArgs e)
        {
            await Task.Delay(200);

            if (rdpClientRequestClose || 1 == Interlocked.CompareExchange(ref closeFlag, 0, 0))
            {
                return;
            }

            // Order: clear the tracked fullscreen flag so UpdateSize is allowed again, sync the
            // display, pause 150 ms, then send the host's pixel size.
            this.SafeIsFullScreen = false;
            await this.SetFullscreenSettings(false);
            await Task.Delay(150);

            await UpdateSize(this.RdpWinFormControl.Width, this.RdpWinFormControl.Height);
            OnFullScreenExit?.Invoke(this, null);

            this.UpdateLayout(false);
            // Resetting both handles makes the next screenshot search for the windows again.
            this.rdpWindowHandle = IntPtr.Zero;
            this.rdpFullScreenWindowHandle = IntPtr.Zero;
        }

        private void RdpClient_OnLoginComplete(object sender, EventArgs e)
        {
            this.isLoginCompleted = true;
        }

        private void RdpClient_OnConnected(object sender, EventArgs e)
        {
            // Matches the masking layout to the fullscreen state the client actually connected in.
            this.UpdateLayout(this.rdpClient.FullScreen);

            OnConnectionSuccess?.Invoke(this, null);
            OnSetWaitState?.Invoke(this, false);

            // Clipboard sync starts only once the connection is up, because the clipboard
            // interface is read from the connected client.
            this.StartClipboardSync();
        }

        private IntPtr FindRdpWindow()
        {
            IntPtr parentHandle = IntPtr.Zero;

            // Before CreateClient or after cleanup there is no window to search.
            if (this.rdpClient is null)
            {
                return IntPtr.Zero;
            }

            // The AxHost handle is read on the UI thread; FindWindowEx then searches the direct
            // children of that handle.
            this.Dispatcher.Invoke(() => { parentHandle = ((AxHost)rdpClient).Handle; });

            IntPtr ret =
                WinapiUtils.User32.FindWindowEx(parentHandle, IntPtr.Zero, "UIMainClass", this.FullScreenTitle);

            // Falls back to the first UIMainClass child with any title when the exact-title search
            // finds nothing.
            if (ret == IntPtr.Zero)
            {
                ret = WinapiUtils.User32.FindWindowEx(parentHandle, IntPtr.Zero, "UIMainClass", IntPtr.Zero);
                this.log.LogDebug("FindRdpWindow: Exact title match failed, tried without title. ParentHandle: {ParentHandle}, FullScreenTitle: '{FullScreenTitle}', Result: {Handle}", parentHandle, this.FullScreenTitle, ret);
            }

            return ret;
        }

        /// <summary>
        /// A zero parent handle makes FindWindowEx search top-level windows. From the window found,
        /// it descends through UIContainerClass to the OPContainerClass output window.
        /// </summary>
        private IntPtr FindRdpFullScreenWindow()
        {
            IntPtr parentHandle = IntPtr.Zero;

            IntPtr ret =
                 WinapiUtils.User32.FindWindowEx(parentHandle, IntPtr.Zero, "UIMainClass", this.FullScreenTitle);

            if (ret == IntPtr.Zero)
            {
                ret = WinapiUtils.User32.FindWindowEx(parentHandle, IntPtr.Zero, "UIMainClass", IntPtr.Zero);
                this.log.LogDebug("FindRdpFullScreenWindow: Exact title match failed, tried without title. FullScreenTitle: '{FullScreenTitle}', Result: {Handle}", this.FullScreenTitle, ret);
            }

            if (ret != IntPtr.Zero)
            {
                ret = WinapiUtils.User32.FindWindowEx(ret, IntPtr.Zero, "UIContainerClass", "");
                ret = WinapiUtils.User32.FindWindowEx(ret, IntPtr.Zero, "OPContainerClass",
                    "Output Painter Window");
            }

            return ret;
        }

        /// <summary>
        /// Teardown shared by fatal errors, DestroyClient and disconnects after DestroyClient. The
        /// clipboard timer stops first; the rest runs on the UI thread because it touches WPF and
        /// WinForms objects.
        /// </summary>
        private void CleanResources()
        {
            StopClipboardSync();

            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    this.Loaded -= RdpControl_Loaded;

                    if (this.AxWinFormsHost != null)
                    {
                        AxWinFormsHost.DpiChanged -= AxWinFormsHost_DpiChanged;

                        // The host is disposed only in windowed mode; in fullscreen it is just
                        // dropped.
                        if (!SafeIsFullScreen)
                        {
                            this.AxWinFormsHost.Dispose();
                        }
                        this.AxWinFormsHost = null;
                    }

                    if (this.RdpWinFormControl != null)
                    {
                        this.RdpWinFormControl = null;
                    }

                    this.clientFocusOperation?.Abort();
                    this.clientFocusOperation = null;

                    if (this.rdpClient != null)
                    {
                        // Events are detached before the client reference is cleared, because
                        // UnsubscribeClientEvents casts rdpClient.
                        this.UnsubscribeClientEvents();
                        this.rdpClient = null;
                        this.Settings.SetClient(null);
                    }
                }
                catch (Exception)
                {
                    //Do nothing if fail - part of clean up
                }

                // Tunnel disposal sits outside the swallowed block, so its failures are logged.
                if (this.sshProxyTunnel != null)
                {
                    try
                    {
                        this.sshProxyTunnel.Dispose();
                    }
                    catch (Exception e)
                    {
                        log.LogError(e.ToString());
                    }
                }
            });
        }

        /// <summary>
        /// Returns true when cleanup can happen now, either because no connection is open or
        /// because the client allows an immediate close. controlCloseWaitForEvents means the client
        /// will close through its events, so it returns false.
        /// </summary>
        private bool RequestClose()
        {
            this.log.LogDebug("RequestClose started");

            if (IsConnected == false)
            {
                return true;
            }
            this.log.LogDebug("RequestClose call RequestClose()");

            return rdpClient.RequestClose() == MSTSCLib.ControlCloseStatus.controlCloseWaitForEvents ? false : true;
        }

        private void RdpClient_OnConfirmClose(object sender, IMsTscAxEvents_OnConfirmCloseEvent e)
        {
            // Allows every close request without asking the user.
            e.pfAllowClose = true;
        }

        /// <summary>
        /// Chooses how a disconnect is reported. After DestroyClient, it only cleans up. Before
        /// login completed, user or local cancellations count as lost and other codes as errors.
        /// After login, the session is marked closed and the code is mapped to an error, a sign-out
        /// or a lost connection.
        /// </summary>
        private void RdpClient_OnDisconnected(object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            this.StopClipboardSync();
            // The clipboard timer stopped above, so only resource cleanup remains when the
            // disconnect follows DestroyClient.
            if (1 == Interlocked.CompareExchange(ref closeFlag, 0, 0))
            {
                this.log.LogDebug(string.Format("rdp client disconected. code {0}, clean resources.",
                    e.discReason));
                this.CleanResources();
            }
            else
            {
                string reason = "";

                // Asks the client for a description combining the disconnect code and the extended
                // reason; it stays empty-string-free only when the client exists.
                reason = this.rdpClient?.GetErrorDescription((uint)e.discReason,
                    (uint)rdpClient.ExtendedDisconnectReason);

                this.log.LogDebug(string.Format(
                    "rdp client disconected. code {0}, reason: {1}, login completed - {2}",
                    e.discReason, reason, this.isLoginCompleted));

                // Before login completed, local, licensing-ended, cancelled and remote-by-user
                // codes raise OnConnectionLost; any other code raises OnConnectionError with the
                // description.
                if (!this.isLoginCompleted)
                {
                    switch (e.discReason)
                    {
                        case (int)RdpControl.DisconnectReason.LocalNotError:
                        case (int)RdpControl.DisconnectReason.ClientEndedLicensingProtocol:
                        case (int)RdpControl.DisconnectReason.ConnectionCanceled:
                        case (int)RdpControl.DisconnectReason.RemoteByUser:
                            OnConnectionLost?.Invoke(this, null);
                            break;
                        default:
                            OnConnectionError?.Invoke(this, reason);
                            break;
                    }

                    // The wait state is cleared only here; after login it was already cleared by
                    // OnConnected.
                    OnSetWaitState?.Invoke(this, false);
                }
                else
                {
                    // Marks the session as finished, so GetScreenshot and the leave-fullscreen
                    // handler stop working.
                    rdpClientRequestClose = true;

                    switch (e.discReason)
                    {
                        // A disconnect by the server is reported as an error with its description.
                        case (int)RdpControl.DisconnectReason.ByServer:
                            OnConnectionError?.Invoke(this, reason);
                            break;
                        // A disconnect by the remote user is reported as a sign-out.
                        case (int)RdpControl.DisconnectReason.RemoteByUser:
                            OnSignOutUserDisconnected.Invoke(this, null);
                            break;
                        default:
                            OnConnectionLost?.Invoke(this, null);
                            break;
                    }
                }
            }
        }

        #endregion

        void RdpControl_Loaded(object sender, RoutedEventArgs e)
        {
            // After CleanResources the host field is null, so a later Loaded does not attach the
            // DPI handler again.
            if (AxWinFormsHost == null)
            {
                return;
            }

            AxWinFormsHost.DpiChanged += AxWinFormsHost_DpiChanged;

            this.ClickHereButton.Content = this.localization.GetText("SecretServerExternalAppSessionViewModel","Button_Click");
        }

        /// <summary>
        /// Brings the RDP window to the foreground.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            // Uses the handle cached by the last screenshot capture; it is zero if no capture has
            // found the window yet.
            var handle = this.IsFullScreen ? this.rdpFullScreenWindowHandle : this.rdpWindowHandle;

            // ApplicationIdle priority runs the activation after other pending dispatcher work.
            this.Dispatcher.InvokeAsync(() =>
            {
                uint foreThread = WinapiUtils.User32.GetWindowThreadProcessId(
                    WinapiUtils.User32.GetForegroundWindow(), IntPtr.Zero);
                uint appThread = WinapiUtils.User32.GetWindowThreadProcessId(handle, IntPtr.Zero);

                this.log.LogDebug("ActivateMainWidnow RdpControl->Button_Click->SetForegroundMainWindow");

                // Windows restricts foreground changes between threads. Briefly attaching this
                // input queue to the current foreground thread lets SetForegroundWindow and
                // SetFocus take effect, and the queues are detached again right after.
                if (foreThread != appThread)
                {
                    WinapiUtils.User32.AttachThreadInput(foreThread, appThread, true);
                    WinapiUtils.User32.SetForegroundWindow(handle);
                    WinapiUtils.User32.SetFocus(handle);
                    WinapiUtils.User32.AttachThreadInput(foreThread, appThread, false);
                }
                else
                {
                    WinapiUtils.User32.SetForegroundWindow(handle);
                }

                this.log.LogDebug($"threadId1 - {foreThread}");
                this.log.LogDebug($"threadId2 - {appThread}");
                // Logs the last Win32 error after the activation calls to help diagnose a failed
                // foreground switch.
                this.log.LogDebug($"last error - {Marshal.GetLastWin32Error()}");
            }, DispatcherPriority.ApplicationIdle);
        }
    }
}
