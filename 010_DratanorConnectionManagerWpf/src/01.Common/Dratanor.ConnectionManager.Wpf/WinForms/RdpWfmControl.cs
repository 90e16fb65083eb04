/*
 * Hosts the Remote Desktop ActiveX client in a WinForms control. It picks Client 11 when its COM
 * class is registered and loads, and Client 9 otherwise. InitializeRdpClient clears any earlier
 * client. SetupAxControl then stores the new host in msRdpClient, docks it to fill and adds it to
 * Controls inside a BeginInit/EndInit pair. IsClient11 records which version loaded, and RdpClient
 * exposes the host as object for callers to cast. The constructor resolves ILoggerFactory from the
 * MvvmCross container, so that singleton must be registered before the control is created.
 */
using Microsoft.Extensions.Logging;
using MvvmCross;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dratanor.ConnectionManager.Wpf.WinForms
{
    public partial class RdpWfmControl : UserControl
    {
        private readonly ILogger<RdpWfmControl> log;

        public bool IsClient11 { get; private set; }

        public RdpWfmControl()
        {
            InitializeComponent();

            var logFactory = Mvx.IoCProvider.GetSingleton<ILoggerFactory>();
            log = logFactory.CreateLogger<RdpWfmControl>();

            Disposed += RdpWfmControl_Disposed;
            // Overrides the Font scaling set by InitializeComponent, so the control is not
            // rescaled by font.
            AutoScaleMode = AutoScaleMode.None;
        }

        private void RdpWfmControl_Disposed(object sender, EventArgs e)
        {
            this.PerformLayout();
            // Unsubscribing makes the handler run once, before the hosted client is released.
            Disposed -= RdpWfmControl_Disposed;
            CleanupControl();
        }

        public void InitializeRdpClient()
        {
            // Clearing first means repeated calls replace the client rather than adding a second
            // one.
            CleanupControl();

            // Check that the COM class of client 11 is registered, and then load it directly.

            if (IsComClassRegistered(Client11Clsid))
            {
                try
                {
                    var control = new AxMSTSCLib.AxMsRdpClient11NotSafeForScripting();
                    SetupAxControl(control);
                    IsClient11 = true;
                    log.LogDebug("RDP ActiveX: using Client 11");
                    return;
                }
                catch (Exception ex)
                {
                    // The HResult is logged as eight hex digits. The partly set-up host is removed
                    // before trying Client 9. A failure creating Client 9 is not caught here.
                    log.LogWarning($"RDP ActiveX: Client 11 CLSID registered but creation failed (0x{ex.HResult:X8}), falling back to Client 9");
                    CleanupControl();
                }
            }
            else
            {
                log.LogDebug("RDP ActiveX: Client 11 CLSID not registered, using Client 9");
            }

            // Reached when the Client 11 class is missing or its creation threw.
            var fallbackControl = new AxMSTSCLib.AxMsRdpClient9NotSafeForScripting();
            SetupAxControl(fallbackControl);
            IsClient11 = false;
        }

        private void CleanupControl()
        {
            // When no client is loaded this is a no-op, so it can run on every initialization and
            // at disposal.
            if (msRdpClient != null)
            {
                Controls.Remove(msRdpClient);
                try
                {
                    msRdpClient.Dispose();
                }
                catch { }
                // Cleared even if Dispose threw, so a later call will not remove or dispose the
                // same host again.
                msRdpClient = null;
            }
        }

        private void SetupAxControl(AxHost control)
        {
            // Stored before initialization, so if a later step throws, CleanupControl in the
            // caller can still find and remove it.
            msRdpClient = control;

            ((ISupportInitialize)msRdpClient).BeginInit();

            msRdpClient.Dock = DockStyle.Fill;
            msRdpClient.Enabled = true;
            msRdpClient.Location = new Point(0, 0);
            msRdpClient.Margin = new Padding(0);
            msRdpClient.Name = "msRdpClient";
            msRdpClient.Size = new Size(150, 234);
            msRdpClient.TabIndex = 0;

            Controls.Add(msRdpClient);

            ((ISupportInitialize)msRdpClient).EndInit();
        }

        private static readonly Guid Client11Clsid = new Guid("{1df7c823-b2d4-4b54-975a-f2ac5d7cf8b8}");

        private static bool IsComClassRegistered(Guid clsid)
        {
            // The :B format wraps the GUID in braces for the HKCR\CLSID key name. Any existing key
            // counts as registered.
            using (var key = Registry.ClassesRoot.OpenSubKey($"CLSID\\{clsid:B}"))
            {
                return key != null;
            }
        }

        public object RdpClient
        {
            // Null before InitializeRdpClient and after cleanup.
            get { return msRdpClient; }
        }
    }
}
