// Stand-in for MSTSCLib, the COM interop assembly of the Windows RDP client (mstscax.dll):
// the interfaces, enums and event argument types that 010 (RdpControl, RdpSettingsWrapper) uses.
using System.Runtime.InteropServices;

namespace MSTSCLib
{
    public enum ControlCloseStatus
    {
        controlCloseCanProceed = 0,
        controlCloseWaitForEvents = 1
    }

    public enum ClientSpec
    {
        FullMode = 0,
        ThinClientMode = 1,
        SmallCacheMode = 2
    }

    [ComImport, Guid("C1E6743A-41C1-4A74-832A-0DD06C1C7A0E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsTscNonScriptable
    {
        string ClearTextPassword { set; }
    }

    [ComImport, Guid("B3378D90-0728-45C7-8ED7-B6159FB92219"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsRdpClientNonScriptable3
    {
        string ConnectionBarText { get; set; }
    }

    [ComImport, Guid("F50FA8AA-1C7D-4F59-B15C-A90CACAE1FCB"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsRdpClientNonScriptable4
    {
        IMsRdpDriveCollection DriveCollection { get; }
    }

    [ComImport, Guid("4F6996D5-D7B1-412C-B0FF-063718566907"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsRdpClientNonScriptable7
    {
        IMsRdpClipboard Clipboard { get; }
    }

    [ComImport, Guid("2E769EE8-00C5-43F6-8DAE-F6A7C43C5F7D"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsRdpClipboard
    {
        bool CanSyncLocalClipboardToRemoteSession();
        void SyncLocalClipboardToRemoteSession();
        bool CanSyncRemoteClipboardToLocalSession();
        void SyncRemoteClipboardToLocalSession();
    }

    [ComImport, Guid("7FF17599-DA2C-4677-AD35-F60C04FE1585"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsRdpDriveCollection
    {
        uint DriveCount { get; }
        IMsRdpDrive get_DriveByIndex(uint index);
    }

    [ComImport, Guid("D28B5458-F694-47A8-8E61-40356A767E46"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsRdpDrive
    {
        string Name { get; }
        bool RedirectionState { get; set; }
    }

    [ComImport, Guid("302D8188-0052-4807-806A-362B628F9AC5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMsRdpExtendedSettings
    {
        void set_Property(string bstrPropertyName, ref object pValue);
    }

    [ComImport, Guid("26036036-4010-4578-8091-0DB9A1EDF9C3"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMsRdpClientAdvancedSettings7
    {
        bool AudioCaptureRedirectionMode { get; set; }
    }

    [ComImport, Guid("605BEFCF-39C1-45CC-A811-068FB7BE346D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMsRdpClientSecuredSettings
    {
        int KeyboardHookMode { get; set; }
    }

    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    public class IMsTscAxEvents_OnFatalErrorEvent
    {
        public int errorCode;

        public IMsTscAxEvents_OnFatalErrorEvent(int errorCode)
        {
            this.errorCode = errorCode;
        }
    }

    public class IMsTscAxEvents_OnAutoReconnectingEvent
    {
        public int disconnectReason;
        public int attemptCount;

        public IMsTscAxEvents_OnAutoReconnectingEvent(int disconnectReason, int attemptCount)
        {
            this.disconnectReason = disconnectReason;
            this.attemptCount = attemptCount;
        }
    }

    public class IMsTscAxEvents_OnUserNameAcquiredEvent
    {
        public string bstrUserName;

        public IMsTscAxEvents_OnUserNameAcquiredEvent(string bstrUserName)
        {
            this.bstrUserName = bstrUserName;
        }
    }

    public class IMsTscAxEvents_OnConfirmCloseEvent
    {
        public bool pfAllowClose;

        public IMsTscAxEvents_OnConfirmCloseEvent(bool pfAllowClose)
        {
            this.pfAllowClose = pfAllowClose;
        }
    }

    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);
    public delegate void IMsTscAxEvents_OnFatalErrorEventHandler(object sender, IMsTscAxEvents_OnFatalErrorEvent e);
    public delegate void IMsTscAxEvents_OnAutoReconnectingEventHandler(object sender, IMsTscAxEvents_OnAutoReconnectingEvent e);
    public delegate void IMsTscAxEvents_OnUserNameAcquiredEventHandler(object sender, IMsTscAxEvents_OnUserNameAcquiredEvent e);
    public delegate void IMsTscAxEvents_OnConfirmCloseEventHandler(object sender, IMsTscAxEvents_OnConfirmCloseEvent e);
}
