using System.Collections.Generic;

namespace Dratanor.ConnectionManager.SecretServer.Models.SoapService
{
    /// <summary>The decrypted launcher arguments (JSON) of GetLauncherArguments, common to all launchers.</summary>
    public class LauncherArguments
    {
        public string sessionkey { get; set; }
        public bool record { get; set; }
        public bool hideRecordingIndicator { get; set; }
        public int InactivityTimeoutMinutes { get; set; }
        public int sessionCallbackIntervalSeconds { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string CredentialProxyType { get; set; }
        public string FingerprintSHA1String { get; set; }
        public bool UseSshProxy { get; set; }
        public string SshProxyHost { get; set; }
        public int SshProxyPort { get; set; }
        public string SshProxyUserName { get; set; }
        public string SshProxyPassword { get; set; }
    }

    /// <summary>Launcher arguments of the Remote Desktop (mstsc) launcher.</summary>
    public class MstscLauncherArguments : LauncherArguments
    {
        public string Computer { get; set; }
        public string Admin { get; set; }
        public bool SmartCard { get; set; }
        public bool Clipboard { get; set; }
        public bool Print { get; set; }
        public bool Drive { get; set; }
        public bool ScreenMode { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public bool? WebAuthn { get; set; }
    }

    /// <summary>Launcher arguments of the SSH (putty) launcher.</summary>
    public class PuttyLauncherArguments : LauncherArguments
    {
        public string Target { get; set; }
        public string SSHPrivateKey { get; set; }
        public string SSHPrivateKeyPassPhrase { get; set; }
        public bool EnableSSHVideoRecording { get; set; }
    }

    /// <summary>Launcher arguments of a custom (external application) launcher.</summary>
    public class CustomLauncherArguments : LauncherArguments
    {
        public string WinProcessName { get; set; }
        public string Processname { get; set; }
        public string WinProcessArgs { get; set; }
        public string WinProcessTunnelArgs { get; set; }
        public string ProcessArgs { get; set; }
        public string ProcessTunnelArgs { get; set; }
        public string FileToRun { get; set; }
        public string WinFileToRun { get; set; }
        public bool WinLaunchAsUser { get; set; }
        public bool WinLoadUserProfile { get; set; }
        public bool WinUseShellExecute { get; set; }
        public bool UseSSHTunnel { get; set; }
        public bool RecordMultipleWindows { get; set; }
        public List<string> AdditionalProcessesToRecord { get; set; }
        public string TunnelRemoteHost { get; set; }
        public int TunnelRemotePort { get; set; }
        public bool PreserveClientProcess { get; set; }
        public string WindowsEscapeCharacter { get; set; }
        public string WindowsCharactersToEscape { get; set; }
        public string ProcessArguments { get; set; }
        public string MacProcessArguments { get; set; }
    }

    /// <summary>GetSymmetricKeyResult: the AES keys of the session, each encrypted with the client's RSA public key.</summary>
    public class GetSymmetricKeyResult
    {
        public byte[] IV { get; set; }
        public byte[] Key { get; set; }
        public byte[] SessionIV { get; set; }
        public byte[] SessionKey { get; set; }
    }

    /// <summary>SessionStatusResultV2 of UpdateStatusV2.</summary>
    public class SessionStatusResultV2
    {
        public bool IsTerminate { get; set; }
        public bool IsWarning { get; set; }
        public bool IsBeingViewed { get; set; }
        public string ErrorMessage { get; set; }
    }
}
