// Stand-in for the SOAP launcher web service of a Secret Server (urn:thesecretserver.com):
// GetLauncherArguments (AES-encrypted launcher arguments), GetSymmetricKey (the AES keys encrypted with the
// client's RSA public key blob), UpdateStatusV2, EndSession and the session recording uploads.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;

namespace SecretServer.StandIn;

public static class Soap
{
    private static readonly XNamespace Urn = "urn:thesecretserver.com";
    private const string SoapNs = "http://www.w3.org/2003/05/soap-envelope";

    public static LaunchedSession NewSession(Secret secret, Launcher launcher, User user) => new()
    {
        Guid = Guid.NewGuid(),
        SessionGuid = Guid.NewGuid(),
        SessionKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)),
        SecretId = secret.Id,
        UserId = user.Id,
        Launcher = launcher,
        Key = RandomNumberGenerator.GetBytes(32),
        Iv = RandomNumberGenerator.GetBytes(16),
        SessionAesKey = RandomNumberGenerator.GetBytes(32),
        SessionAesIv = RandomNumberGenerator.GetBytes(16)
    };

    public static (int Status, string Body) Handle(Store store, string request)
    {
        XElement call;
        try
        {
            call = XDocument.Parse(request).Descendants(XName.Get("Body", SoapNs)).Elements().First();
        }
        catch (Exception)
        {
            return (400, Fault("Malformed SOAP request."));
        }

        string Arg(string name) => call.Element(Urn + name)?.Value.Trim();

        LaunchedSession BySessionKey() => store.Sessions.Values.FirstOrDefault(s => s.SessionKey == Arg("sessionKey"));

        LaunchedSession ByGuid(string name) =>
            Guid.TryParse(Arg(name), out var guid) ? store.Sessions.Values.FirstOrDefault(s => s.Guid == guid || s.SessionGuid == guid) : null;

        switch (call.Name.LocalName)
        {
            case "GetLauncherArguments":
            {
                var session = ByGuid("guid");
                if (session == null)
                {
                    return (500, Fault("Unknown launcher session."));
                }

                var json = LauncherArguments(store, session);
                return (200, Envelope(new XElement(Urn + "GetLauncherArgumentsResponse", Encrypt(json, session.Key, session.Iv))));
            }
            case "GetSymmetricKey":
            {
                var session = ByGuid("guid");
                if (session == null)
                {
                    return (500, Fault("Unknown launcher session."));
                }

                using var rsa = new RSACryptoServiceProvider();
                rsa.ImportCspBlob(Convert.FromBase64String(Arg("publicKeyBlob")));
                string Wrap(byte[] value) => Convert.ToBase64String(rsa.Encrypt(value, true));
                return (200, Envelope(new XElement(Urn + "GetSymmetricKeyResponse",
                    new XElement(Urn + "GetSymmetricKeyResult",
                        new XElement(Urn + "IV", Wrap(session.Iv)),
                        new XElement(Urn + "Key", Wrap(session.Key)),
                        new XElement(Urn + "SessionIV", Wrap(session.SessionAesIv)),
                        new XElement(Urn + "SessionKey", Wrap(session.SessionAesKey))))));
            }
            case "UpdateStatusV2":
            {
                var session = BySessionKey();
                if (session != null)
                {
                    session.StatusUpdates++;
                }

                var message = session == null ? "Unknown session." : session.Ended ? "The session has ended." : string.Empty;
                return (200, Envelope(new XElement(Urn + "UpdateStatusV2Response",
                    new XElement(Urn + "SessionStatusResultV2",
                        new XElement(Urn + "IsTerminate", session == null || session.Ended ? "true" : "false"),
                        new XElement(Urn + "IsWarning", "false"),
                        new XElement(Urn + "IsBeingViewed", "false"),
                        new XElement(Urn + "ErrorMessage", message)))));
            }
            case "EndSession":
            {
                var session = BySessionKey();
                if (session == null)
                {
                    return (500, Fault("Unknown session."));
                }

                session.Ended = true;
                return (200, Envelope(new XElement(Urn + "EndSessionResponse")));
            }
            case "PostCurrentScreenshot":
            case "PostEncodedSegment":
            {
                var session = ByGuid("sessionGuid");
                if (session == null || session.Ended)
                {
                    return (500, Fault("Unknown or ended session."));
                }

                Convert.FromBase64String(Arg("iv"));
                Convert.FromBase64String(Arg(call.Name.LocalName == "PostEncodedSegment" ? "contents" : "imageContents"));
                if (call.Name.LocalName == "PostEncodedSegment")
                {
                    session.Segments++;
                }
                else
                {
                    session.Screenshots++;
                }

                return (200, Envelope(new XElement(Urn + call.Name.LocalName + "Response")));
            }
            case "SessionRecordingComplete":
            {
                var session = ByGuid("sessionGuid");
                if (session == null)
                {
                    return (500, Fault("Unknown session."));
                }

                session.RecordingComplete = true;
                return (200, Envelope(new XElement(Urn + "SessionRecordingCompleteResponse")));
            }
            default:
                return (500, Fault($"Unknown SOAP call {call.Name.LocalName}."));
        }
    }

    /// <summary>The launcher arguments JSON the client parses, built from the secret's fields.</summary>
    private static string LauncherArguments(Store store, LaunchedSession session)
    {
        var secret = store.Secret(session.SecretId);
        var host = session.PromptFieldValue ?? secret.FieldValue("machine", "server", "host");
        var common = new Dictionary<string, object>
        {
            ["sessionkey"] = session.SessionKey,
            ["record"] = session.Launcher.Recorded,
            ["hideRecordingIndicator"] = false,
            ["InactivityTimeoutMinutes"] = 0,
            ["sessionCallbackIntervalSeconds"] = 1,
            ["Username"] = secret.FieldValue("username"),
            ["Password"] = secret.FieldValue("password"),
            ["CredentialProxyType"] = string.Empty
        };

        if (session.Launcher.Application == "putty")
        {
            common["Host"] = host;
            common["Port"] = int.TryParse(secret.FieldValue("port"), out var sshPort) ? sshPort : 22;
            common["Target"] = string.Empty;
            common["SSHPrivateKey"] = secret.FieldValue("private-key");
            common["SSHPrivateKeyPassPhrase"] = secret.FieldValue("private-key-passphrase");
            common["EnableSSHVideoRecording"] = false;
        }
        else
        {
            common["Computer"] = host;
            common["Port"] = int.TryParse(secret.FieldValue("port"), out var rdpPort) ? rdpPort : 3389;
            common["Domain"] = secret.FieldValue("domain");
            common["Host"] = string.Empty;
            common["Admin"] = "False";
            common["Clipboard"] = true;
            common["Print"] = false;
            common["Drive"] = false;
            common["SmartCard"] = false;
            common["ScreenMode"] = false;
            common["DesktopWidth"] = 0;
            common["DesktopHeight"] = 0;
            common["UseSshProxy"] = false;
            common["SshProxyHost"] = string.Empty;
            common["SshProxyPort"] = 0;
            common["SshProxyUserName"] = string.Empty;
            common["SshProxyPassword"] = string.Empty;
            common["FingerprintSHA1String"] = string.Empty;
        }

        return JsonSerializer.Serialize(common);
    }

    /// <summary>AES-CBC over the UTF-16 text, written as hex: the form the client's launcher decrypts.</summary>
    private static string Encrypt(string text, byte[] key, byte[] iv)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        return Convert.ToHexString(aes.EncryptCbc(Encoding.Unicode.GetBytes(text), iv, PaddingMode.PKCS7));
    }

    private static string Envelope(XElement content) =>
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
        new XElement(XName.Get("Envelope", SoapNs), new XAttribute(XNamespace.Xmlns + "soap", SoapNs),
            new XElement(XName.Get("Body", SoapNs), content)).ToString(SaveOptions.DisableFormatting);

    private static string Fault(string message) =>
        Envelope(new XElement(XName.Get("Fault", SoapNs), new XElement(XName.Get("Reason", SoapNs), new XElement(XName.Get("Text", SoapNs), message))));
}
