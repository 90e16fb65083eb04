/*
 * Holds what is needed to launch an external process as a secret: credentials, Windows and Mac
 * process details, recording options, and SSH proxy and tunnel settings. Both SecStr passwords are
 * serialized through a custom Newtonsoft converter and released by Dispose.
 */
using System;
using System.Collections.Generic;
using Dratanor.ConnectionManager.Common.Constants;
using Dratanor.ConnectionManager.SecureStrings;
using Newtonsoft.Json;

namespace Dratanor.ConnectionManager.Common.Models;
public class ExternalApplicationSecret :Secret, SshProxySecret, IDisposable
{
    /// <summary>
    /// Fixes the secret type to ExternalApplication, so callers never set it themselves.
    /// </summary>
    public ExternalApplicationSecret()
        : base(SecretType.ExternalApplication)
    { }

    public string UserName { get; set; }
    /// <summary>
    /// Newtonsoft reads and writes the SecStr value through this converter rather than as an
    /// ordinary string.
    /// </summary>
    [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
    public SecStr Password { get; set; }
    public string ProcessName { get; set; }
    public string ProcessArguments { get; set; }
    public string MacProcessName { get; set; }
    public string MacProcessArguments { get; set; }
    public string Domain { get; set; }
    public bool LaunchAsUser { get; set; }
    public string FileToRun { get; set; }
    public bool LoadUserProfile { get; set; }

    public bool UseShellExecute { get; set; }
    public object MacFileToRun { get; set; }
    public bool RecordMultipleWindows { get; set; }
    public string AdditionalProcessesToRecord { get; set; }

    public bool UseSshProxy { get; set; }
    public string SshProxyHost { get; set; }
    public int SshProxyPort { get; set; }
    public string SshProxyUserName { get; set; }
    [JsonConverter(typeof(SecStrNewtonsoftJsonConverter))]
    public SecStr SshProxyPassword { get; set; }
    public string SshPublicKeyFingerPrint { get; set; }
    public string TunnelRemoteHost { get; set; }
    public int TunnelRemotePort { get; set; }

    public bool PreserveClientProcess { get; set; }

    public List<string> FilesToCreate { get; set; }

    /// <summary>
    /// Disposes both passwords; the null-conditional calls skip whichever is null, so an
    /// unpopulated instance can be disposed.
    /// </summary>
    public void Dispose()
    {
        Password?.Dispose();
        SshProxyPassword?.Dispose();
    }
}
